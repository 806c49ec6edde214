// Stand-in for CoreTweet's streaming types (stream kinds, parameters and messages of the CoreTweet
// Twitter library). Only the members Bbs uses.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CoreTweet.Streaming
{
    public enum StreamingType
    {
        User,
    }

    public class StreamingParameters
    {
        /// <summary>Parameter name to value.</summary>
        public IDictionary<string, object> Parameters { get; private set; }

        /// <summary>
        /// Each parameter is a lambda whose parameter name is the key and whose body is the value,
        /// e.g. track => "#nhk".
        /// </summary>
        public StreamingParameters(params Expression<Func<string, object>>[] streamingParameters)
        {
            Parameters = new Dictionary<string, object>();
            foreach (var expression in streamingParameters)
            {
                string name = expression.Parameters[0].Name;
                Parameters[name] = expression.Compile()(name);
            }
        }
    }

    public abstract class StreamingMessage
    {
    }

    public class StatusMessage : StreamingMessage
    {
        public Status Status { get; internal set; }
    }
}
