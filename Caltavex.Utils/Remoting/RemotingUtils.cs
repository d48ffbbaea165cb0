using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Remoting
{
    /// <summary>
    /// .NET Remoting over IPC channels: a process serves objects under a port name and reaches
    /// other processes' objects by ipc://port/object URLs. Mono serves the IPC channel over Unix
    /// sockets.
    /// </summary>
    public static class RemotingUtils
    {
        private static readonly object sync_ = new object();

        public static void RegisterIpcServerChannel(Tracer tracer, string portName, string channelName)
        {
            RegisterIpcServerChannel(tracer, portName, channelName, 0, null, null, false);
        }

        /// <summary>
        /// Registers a channel that serves this process's objects under portName and also carries
        /// its calls to other processes (and the callbacks they make). Full deserialization is
        /// allowed so that clients can pass their own remote objects. authorizedGroup, when set,
        /// limits the clients on Windows; secure asks for authenticated connections.
        /// </summary>
        public static void RegisterIpcServerChannel(Tracer tracer, string portName, string channelName, int connectionTimeout,
                                                    IServerChannelSinkProvider serverSinkProvider, string authorizedGroup, bool secure)
        {
            IDictionary properties = new Hashtable();
            properties["name"] = channelName;
            properties["portName"] = portName;
            if (connectionTimeout > 0)
            {
                properties["connectionTimeout"] = connectionTimeout;
            }
            if (EnvironmentUtils.IsWindows())
            {
                if (!string.IsNullOrEmpty(authorizedGroup))
                {
                    properties["authorizedGroup"] = authorizedGroup;
                }
                properties["secure"] = secure;
            }
            if (serverSinkProvider == null)
            {
                BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
                provider.TypeFilterLevel = TypeFilterLevel.Full;
                serverSinkProvider = provider;
            }
            IpcChannel channel = new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverSinkProvider);
            lock (sync_)
            {
                ChannelServices.RegisterChannel(channel, false);
            }
            tracer.Info("IPC channel {0} serves port {1}", channelName, portName);
        }

        public static bool IsChannelExist(string channelName)
        {
            return ChannelServices.GetChannel(channelName) != null;
        }

        public static void UnregisterChannel(string channelName)
        {
            IChannel channel = ChannelServices.GetChannel(channelName);
            if (channel != null)
            {
                IChannelReceiver receiver = channel as IChannelReceiver;
                if (receiver != null)
                {
                    receiver.StopListening(null);
                }
                ChannelServices.UnregisterChannel(channel);
            }
        }

        /// <summary>Serves the object under a generated URI, for as long as the process lives.</summary>
        public static ObjRef RegisterImmortalRemotingInstance(Tracer tracer, MarshalByRefObject instance)
        {
            return RegisterImmortalRemotingInstance(tracer, instance, null);
        }

        /// <summary>Serves the object under the URI, for as long as the process lives.</summary>
        public static ObjRef RegisterImmortalRemotingInstance(Tracer tracer, MarshalByRefObject instance, string uri)
        {
            ObjRef objRef = uri == null ? RemotingServices.Marshal(instance) : RemotingServices.Marshal(instance, uri);
            ILease lease = RemotingServices.GetLifetimeService(instance) as ILease;
            if (lease != null)
            {
                lease.Register(new ImmortalitySponsor(tracer));
            }
            tracer.Info("Serving {0} as {1}", instance.GetType().Name, RemotingServices.GetObjectUri(instance));
            return objRef;
        }

        /// <summary>A proxy to the object another process serves at the URL.</summary>
        public static object GetMarshaledRemoteObject(Type type, string url)
        {
            EnsureClientChannel_(url);
            return Activator.GetObject(type, url);
        }

        private static void EnsureClientChannel_(string url)
        {
            if (!url.StartsWith("ipc://", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            lock (sync_)
            {
                foreach (IChannel channel in ChannelServices.RegisteredChannels)
                {
                    if (channel is IpcChannel || channel is IpcClientChannel)
                    {
                        return;
                    }
                }
                IDictionary properties = new Hashtable();
                properties["name"] = "ipc client " + Guid.NewGuid();
                ChannelServices.RegisterChannel(new IpcClientChannel(properties, new BinaryClientFormatterSinkProvider()), false);
            }
        }
    }
}
