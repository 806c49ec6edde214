/*
 * A contract for a module with a Load and an Unload step.
 */
namespace NicoHeehaw.Framework {
    public interface IModule {
        void Load();
        void Unload();
    }
}
