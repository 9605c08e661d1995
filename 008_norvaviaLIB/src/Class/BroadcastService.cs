/*
 * Keeps one registry of named channels for the whole process, creating each channel the first time
 * it is asked for. Broadcasts and reply requests are forwarded as object arrays whose first
 * element is a ConnectionVariable, and a reply is whatever the first answering listener stores in
 * that variable.
 */
using norvavia.LIB.Class;
using System.Collections.Generic;

namespace norvavia.LIB.Class
{
    public static class BroadcastService
    {
        /// <summary>
        /// Shared by every caller; an entry stays until CleanUp finds it without listeners.
        /// </summary>
        private static Dictionary<string, Channel> channels = new Dictionary<string, Channel>();

        public static Channel GetChannel(string channelName)
        {
            if (!channels.ContainsKey(channelName))
            {
                channels[channelName] = new Channel();
            }
            return channels[channelName];
        }

        public static void CleanUp()
        {
            var toRemove = new List<string>();

            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            foreach (var pair in channels)
            {
                if (pair.Value.NumberListerner() == 0)
                    toRemove.Add(pair.Key);
            }

            foreach (var chan in toRemove)
                channels.Remove(chan);
        }

        public static void BroadcastToAllListerner(string channelName, object arg)
        {
            Channel channel = GetChannel(channelName);
            var varName = new ConnectionVariable(typeof(object));
            // Listeners receive object[] { variable, arg }, the same shape as a reply request,
            // though the variable is never read back here.
            channel.SendToAllListener(new object[] { varName, arg });
        }

        public static void GetFirstReply(string channelName, IVariable reply, params object[] arg)
        {
            Channel channel = GetChannel(channelName);
            // For arg {a, b} this builds {reply, a, b}, unlike the overload below.
            var args = new object[arg.Length + 1];
            args[0] = reply;
            for (int i = 1; i < args.Length; i++) args[i] = arg[i - 1];
            channel.GetFirstReply(args);
        }

        public static object GetFirstReply(string channelName, params object[] arg)
        {
            IVariable reply = new ConnectionVariable(typeof(object));
            Channel channel = GetChannel(channelName);
            // A single argument is passed bare, while two or more stay wrapped, so {a, b} gives
            // {reply, object[]{a, b}}. The result is null when no listener sets the reply.
            var args = new object[] { reply, arg.Length == 1 ? arg[0]: arg };
            channel.GetFirstReply(args);
            return reply.Value;
        }

        public static object GetFirstReply(string channelName)
        {
            IVariable reply = new ConnectionVariable(typeof(object));
            Channel channel = GetChannel(channelName);
            var args = new object[] { reply };
            channel.GetFirstReply(args);
            return reply.Value;
        }
    }
}
