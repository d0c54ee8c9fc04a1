// Stand-in for the outside libraries torneTec.Common.MessageHandler, .MessageClient and .DotNetAdapter:
// the message handlers that a module initializes, the filter that hands a dispatcher advice's messages
// to the callbacks registered for its filter id, and the product log written to the trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageClient;

namespace torneTec.Common.MessageHandler
{
    public delegate void MessageCallbackHandler(IEnumerable<IMessageInfo> messageInfos);

    public interface IMessageInfo
    {
        string GetMessageText(bool withSource);
    }

    public interface INewMessageFilter
    {
        void RegisterCallbackEx(int filterId, MessageCallbackHandler callback);
        void UnregisterCallback(int filterId, MessageCallbackHandler callback);
    }

    public interface IMessageHandler
    {
        void InitializeMessageHandler(int renderFlags, int advancedRenderFlags, string moduleName);
        void DestroyMessageHandler();
        INewMessageFilter NewMessageFilter { get; }
    }

    public interface IMessageHandlerAdvanced
    {
        void InitializeMessageHandler(int renderFlags, int advancedRenderFlags, string moduleName);
        void DestroyMessageHandler();
        ProductInfo ProductInfo { get; }
    }

    public class ProductInfo
    {
        public void WriteProductLogHeader(string productName, bool withMachine, bool withTime)
        {
            Trace.WriteLine(String.Format("{0}: log started{1}{2}", productName,
                                          withMachine ? " on " + Environment.MachineName : "",
                                          withTime ? " at " + DateTime.Now : ""));
        }

        public void WriteProductLogTerminator(string productName)
        {
            Trace.WriteLine(productName + ": log ended");
        }
    }
}

namespace torneTec.Common.MessageHandler.MessageClient
{
    public class MessageInfo : IMessageInfo
    {
        private readonly IPAddress source;
        private readonly string text;

        public MessageInfo(IPAddress source, string text)
        {
            this.source = source;
            this.text = text;
        }

        public string GetMessageText(bool withSource)
        {
            return withSource ? source + ": " + text : text;
        }
    }

    /// <summary>
    /// The callbacks live in one table for the process, so a filter keeps working after the handler
    /// that handed it out is destroyed.
    /// </summary>
    public class MessageFilter : INewMessageFilter
    {
        private static readonly Dictionary<int, List<MessageCallbackHandler>> callbacks =
            new Dictionary<int, List<MessageCallbackHandler>>();

        public void RegisterCallbackEx(int filterId, MessageCallbackHandler callback)
        {
            lock (callbacks)
            {
                List<MessageCallbackHandler> registered;
                if (!callbacks.TryGetValue(filterId, out registered))
                {
                    callbacks[filterId] = registered = new List<MessageCallbackHandler>();
                }
                registered.Add(callback);
            }
        }

        public void UnregisterCallback(int filterId, MessageCallbackHandler callback)
        {
            lock (callbacks)
            {
                List<MessageCallbackHandler> registered;
                if (callbacks.TryGetValue(filterId, out registered))
                {
                    registered.Remove(callback);
                }
            }
        }

        internal static void Deliver(int filterId, IEnumerable<IMessageInfo> messageInfos)
        {
            MessageCallbackHandler[] registered;
            lock (callbacks)
            {
                List<MessageCallbackHandler> list;
                if (!callbacks.TryGetValue(filterId, out list))
                {
                    return;
                }
                registered = list.ToArray();
            }

            foreach (MessageCallbackHandler callback in registered)
            {
                callback(messageInfos);
            }
        }
    }
}

namespace torneTec.Common.MessageHandler.DotNetAdapter
{
    public class MessageHandlerBase : IMessageHandler
    {
        private string moduleName;

        public void InitializeMessageHandler(int renderFlags, int advancedRenderFlags, string moduleName)
        {
            this.moduleName = moduleName;
        }

        public void DestroyMessageHandler()
        {
            moduleName = null;
        }

        /// <summary>
        /// Handed out only while the handler is initialized.
        /// </summary>
        public INewMessageFilter NewMessageFilter
        {
            get
            {
                if (moduleName == null)
                {
                    throw new InvalidOperationException("The message handler is not initialized.");
                }
                return new MessageFilter();
            }
        }
    }

    public class MessageHandlerAdvanced : MessageHandlerBase, IMessageHandlerAdvanced
    {
        private readonly ProductInfo productInfo = new ProductInfo();

        public ProductInfo ProductInfo
        {
            get { return productInfo; }
        }
    }
}
