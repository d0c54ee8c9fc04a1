// Stand-in for the outside library torneTec.Common.CmnDSMessageDispatchServer2: the machine's message
// dispatch server. It holds one advice table for the whole process, as the real server holds one for
// the machine. Messages from a target enter through Send and go, synchronously and in order, to the
// callbacks registered for every advice on the target's address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageClient;

namespace torneTec.Common.CmnDSMessageDispatchServer2
{
    public interface IDsMessageDispatcher
    {
        void AdviseByIp(int ipAddress, out int filterId);
        void Unadvise(int filterId);
    }

    public class MessageDispatcherClass : IDsMessageDispatcher
    {
        /// <summary>
        /// Filter id to the packed address (the first four address bytes in machine byte order).
        /// </summary>
        private static readonly Dictionary<int, int> advices = new Dictionary<int, int>();
        private static int lastFilterId;

        public void AdviseByIp(int ipAddress, out int filterId)
        {
            lock (advices)
            {
                filterId = ++lastFilterId;
                advices.Add(filterId, ipAddress);
            }
        }

        public void Unadvise(int filterId)
        {
            lock (advices)
            {
                advices.Remove(filterId);
            }
        }

        /// <summary>
        /// Delivers the texts that the target at source sent, as one batch.
        /// </summary>
        public static void Send(IPAddress source, params string[] texts)
        {
            int ipAddress = BitConverter.ToInt32(source.GetAddressBytes(), 0);
            List<int> filterIds;
            lock (advices)
            {
                filterIds = advices.Where(a => a.Value == ipAddress).Select(a => a.Key).OrderBy(id => id).ToList();
            }

            List<IMessageInfo> messageInfos = texts.Select(text => (IMessageInfo)new MessageInfo(source, text)).ToList();
            foreach (int filterId in filterIds)
            {
                MessageFilter.Deliver(filterId, messageInfos);
            }
        }
    }
}
