/*
 * Base view model for the main window's tabs. Each property raises PropertyChanged only when its
 * value changes. The constructor listens to its own PropertyChanged and, whenever Selected
 * changes, calls Select or UnSelect on a thread-pool worker via Extensions.ThreadPool. Subclass
 * handlers therefore run off the thread that changed Selected. The base Refresh, Select and
 * UnSelect throw, so subclasses override the ones their callers use. CloseCommand removes the tab
 * from TopViewModel.TabItems, and DefaultSort orders items so that URLs in history come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NicoHeehaw.Framework;
using System.Threading;
using NicoHeehaw.Framework.Manager;
using System.Windows.Input;
using System.Windows.Media;
using Bbs;
using System.Windows;

namespace NicoHeehaw.ViewModel.Main
{
    public class TabPart : Framework.ViewModel
    {
        /// <summary>
        /// Must be set before CloseCommand executes, because the close handler dereferences it.
        /// </summary>
        MainViewModel _topviewmodel;
        public MainViewModel TopViewModel
        {
            get { return _topviewmodel; }
            set
            {
                if (this._topviewmodel == value) return;
                _topviewmodel = value;
                this.OnPropertyChanged("TopViewModel");
            }
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (this._title == value) return;
                _title = value;
                this.OnPropertyChanged("Title");
            }
        }

        bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (this._enabled == value) return;
                _enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (this._selected == value) return;
                _selected = value;
                this.OnPropertyChanged("Selected");
            }
        }

        object _itemsource;
        public object ItemSource
        {
            get { return _itemsource; }
            set
            {
                // Compares by reference, so assigning the same collection instance again raises no
                // notification.
                if (this._itemsource == value) return;
                _itemsource = value;
                this.OnPropertyChanged("ItemSource");
            }
        }

        Brush _forecolor;
        public Brush ForeColor
        {
            get { return _forecolor; }
            set
            {
                if (this._forecolor == value) return;
                _forecolor = value;
                this.OnPropertyChanged("ForeColor");
            }
        }

        Visibility _closevisible;
        public Visibility CloseVisible
        {
            get { return _closevisible; }
            set
            {
                if (this._closevisible == value) return;
                _closevisible = value;
                this.OnPropertyChanged("CloseVisible");
            }
        }

        ICommand _closecommand;
        public ICommand CloseCommand
        {
            get
            {
                // Created on first access and cached, so bindings always receive the same command
                // instance.
                if (_closecommand == null) _closecommand = new RelayCommand(ExcuteCloseCommand, CanExcuteCloseCommand);
                return _closecommand;
            }
        }

        public TabPart()
        {
            this.PropertyChanged += (s, e) =>
            {
                // Runs for every property change but acts only on Selected. The worker reads
                // this.Selected when it runs, not the value at the moment of the change.
                Extensions.ThreadPool(this, (_) =>
                {
                    if (e.PropertyName == "Selected")
                    {
                        if (this.Selected)
                            this.Select();
                        else
                            this.UnSelect();
                    }
                });
            };
        }

        public virtual void Refresh(string url)
        {
            // The base versions throw, so a subclass must override any of these that can be
            // reached.
            throw new Exception();
        }

        public virtual void Refresh()
        {
            throw new Exception();
        }

        public virtual void Select()
        {
            throw new Exception();
        }

        public virtual void UnSelect()
        {
            throw new Exception();
        }

        protected virtual bool CanExcuteCloseCommand(object param)
        {
            return true;
        }

        protected virtual void ExcuteCloseCommand(object param)
        {
            this.TopViewModel.TabItems.Remove(this);
        }

        protected List<T> DefaultSort<T>(List<T> items) where T : IBbsItem
        {
            // OrderBy is stable. For example, [A not in history, B in history, C in history]
            // becomes [B, C, A].
            return items.OrderBy(x => SettingManager.History.Contains(x.Url) ? 0 : 1).ToList();
        }
    }
}
