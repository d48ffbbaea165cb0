/*
 * Lets message clients run methods of registered plugin objects by name. AddPlugin scans a
 * plugin's public instance methods once for ExecutableAttribute and stores them under the plugin's
 * Name, and RemovePlugin drops that entry. Each incoming Request message names a plugin, a method
 * and optionally one parameter. The request is validated, the parameter is read from the message
 * according to the method's declared parameter type, and the method is invoked by reflection. Its
 * return value, or the failure's message, is then sent back. The plugin table is shared by these
 * paths and guarded by one reader-writer lock: registration takes the writer side, and request
 * handling holds the reader side for the whole call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Caltavex.Common.Agent;
using Caltavex.Utils.Trace;


namespace Caltavex
{
    public class PluginManager : MessageServer
    {
        /// <summary>
        /// The service name given to MessageServer depends on the DevMode flag: the test plugin
        /// service in dev mode, the SDP plugin service otherwise.
        /// </summary>
        public PluginManager(Tracer tracer) : base(!AgentEnvironmentUtils.DevMode ? ProtocolConstants.SDP_PLUGIN_SERVICE : ProtocolConstants.TEST_PLUGIN_SERVICE) 
        {
            if (tracer == null)
            {
                throw new ArgumentNullException("tracer");
            }

            tracer_ = tracer;
            pluginLock_ = new ReaderWriterLock();
            // Keyed by plugin name and only read or changed while pluginLock_ is held.
            plugins_ = new SortedDictionary<string, PluginInfo>();
            tracer_.Info("PluginManager is up and running");
        }

        /// <summary>
        /// Adds plugin to the registered plugins.
        /// </summary>
        /// <param name="plugin">Plugin to add.</param>
        public void AddPlugin(IPlugin plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }

            if (String.IsNullOrEmpty(plugin.Name))
            {
                throw new ArgumentException("plugin.Name");
            }

            try
            {
                // -1 waits without timeout, including for requests in flight, since those hold the
                // reader lock until the plugin method returns and the reply is sent. The duplicate
                // check sits inside the writer lock so two concurrent registrations of one name
                // cannot both pass it.
                pluginLock_.AcquireWriterLock(-1);
                if (plugins_.ContainsKey(plugin.Name))
                {
                    throw new ArgumentException("Plugin: " + plugin.Name + " already exists!");
                }

                // GetPluginInfo_ throws if two marked methods share a name; the finally still
                // releases the lock and nothing is stored.
                plugins_[plugin.Name] = GetPluginInfo_(plugin);
            }
            finally
            {
                pluginLock_.ReleaseWriterLock();
            }

            tracer_.Info("Plugin {0} has been registered.", plugin.Name);
        }

        /// <summary>
        /// Removes plugin from the registered plugins.
        /// </summary>
        /// <param name="plugin">Plugin to remove.</param>
        public void RemovePlugin(IPlugin plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }

            if (String.IsNullOrEmpty(plugin.Name))
            {
                throw new ArgumentException("plugin.Name");
            }

            try
            {
                pluginLock_.AcquireWriterLock(-1);
                // Removal goes by name only: an unknown name is silently ignored, and a different
                // instance with the same Name removes the registered one.
                plugins_.Remove(plugin.Name);
            }
            finally
            {
                pluginLock_.ReleaseWriterLock();
            }

            tracer_.Info("Plugin {0} has been removed.", plugin.Name);
        }

        #region MessageServer Overrides

        protected override void OnConnect_(IntPtr client)
        {
            tracer_.Debug("Connection from: {0} (thread ID: {1})", client, Thread.CurrentThread.ManagedThreadId);
        }

        protected override void OnMessage_(IntPtr client, IMessage message)
        {
            tracer_.Debug("Message: {0}, from: {1}", message.Type, client);
            try
            {
                // Message types other than Request and Response fall through the switch and are
                // ignored.
                switch (message.Type)
                {
                    case MessageType.Request:
                        ProcessRequest_(client, message);
                        break;
                    case MessageType.Response:
                        // Thrown only to reach the catch below, which logs it; nothing is sent
                        // back to the client.
                        throw new Exception("Unexpected response message from: " + client);
                }
            }
            catch (Exception e)
            {
                // No exception from message handling propagates back into MessageServer.
                tracer_.Error("OnMessage failed with: {0}", e.ToString());
            }
        }

        #endregion

        #region Private Methods & Members

        /// <summary>
        /// Names of the message fields read from requests and written to responses and error
        /// messages; renaming any of them changes the message format clients must use.
        /// </summary>
        private const string KEY_PLUGIN = "Plugin";
        private const string KEY_METHOD = "Method";
        private const string KEY_PARAM = "Param";
        private const string KEY_RESULT = "Result";
        private const string KEY_ERROR = "Error";

        private void ProcessRequest_(IntPtr client, IMessage request)
        {
            try
            {
                try
                {
                    // The reader lock spans lookup, invocation and sending, so a plugin cannot be
                    // removed while its method runs, and AddPlugin or RemovePlugin waits until the
                    // call and its reply are finished.
                    pluginLock_.AcquireReaderLock(-1);
                    PluginInfo plugin;
                    MethodInfo method;

                    GetInvocationParametersUnsafe_(request, out plugin, out method);
                    // Invoke wraps anything the plugin method throws in a
                    // TargetInvocationException, which is unwrapped below.
                    Object output = method.Invoke(plugin.Plugin, GetInputParameters_(request, method));

                    // The declared return type, not the runtime type of output, selects how the
                    // result is marshalled.
                    SendOutputToClient_(client, output, method.ReturnParameter.ParameterType);
                }
                finally
                {
                    pluginLock_.ReleaseReaderLock();
                }
            }
            catch (TargetInvocationException e)
            {
                // handle 'real' exceptions thrown by the plugin method
                SendException_(client, e.InnerException);
            }
            catch (Exception e)
            {
                // Validation, marshalling and sending failures also reach the client as error
                // messages; if the method had already run, its side effects remain.
                SendException_(client, e);
            }
        }

        private static PluginInfo GetPluginInfo_(IPlugin plugin)
        {
            IDictionary<String, MethodInfo> methods = new SortedDictionary<String, MethodInfo>();
            // These flags also return inherited public instance methods, so marked methods of base
            // classes are exposed too.
            MethodInfo[] pluginMethods = plugin.GetType().GetMethods(BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public);
            foreach (MethodInfo method in pluginMethods)
            {
                // Passing true includes attributes inherited from overridden base methods.
                foreach (Attribute attribute in method.GetCustomAttributes(true))
                {
                    // Exact type match, so attributes derived from ExecutableAttribute are not
                    // recognised.
                    if (attribute.GetType().Equals(typeof(ExecutableAttribute)))
                    {
                        // Add throws ArgumentException when two marked overloads share a name,
                        // which makes AddPlugin fail for that plugin.
                        methods.Add(method.Name, method);
                        break;
                    }
                }
            }

            return new PluginInfo(plugin, methods);
        }

        /// <summary>
        /// Reads plugins_ without locking, so callers must already hold pluginLock_. The checks run
        /// in order: required keys, plugin name, method name, then Param presence against the
        /// method's arity. For example, a method taking one int passes only when Param is present,
        /// and a parameterless one only when it is absent.
        /// </summary>
        private void GetInvocationParametersUnsafe_(IMessage request, out PluginInfo plugin, out MethodInfo method)
        {
            if (!(request.Exists(KEY_PLUGIN) &&
                request.Exists(KEY_METHOD)))
            {
                throw new ArgumentException("Invalid request message!");
            }

            String pluginName = request.GetString(KEY_PLUGIN);
            if (!plugins_.ContainsKey(pluginName))
            {
                throw new Exception(string.Format("Invalid plugin name {0}!", pluginName));
            }
            plugin = plugins_[pluginName];

            String methodName = request.GetString(KEY_METHOD);
            if (!plugin.Methods.ContainsKey(methodName))
            {
                throw new Exception(string.Format("Invalid method name {0}!", methodName));
            }
            method = plugin.Methods[methodName];

            ParameterInfo[] methodParams = method.GetParameters();
            if (request.Exists(KEY_PARAM) && methodParams.Length == 0)
            {
                throw new Exception(string.Format("Attempt to call parameterless method {0} with parameters!", methodName));
            }

            if (!request.Exists(KEY_PARAM) && methodParams.Length > 0)
            {
                throw new Exception(string.Format("Attempt to call parametered method {0} without any parameters!", methodName));
            }

            // Reached with Param present for methods of two or more parameters, so only zero- or
            // one-parameter methods can be called.
            if (methodParams.Length > 1)
            {
                throw new Exception(string.Format("Attempt to call method {0} with more than a single parameter!", methodName));
            }
        }

        private static Object[] GetInputParameters_(IMessage request, MethodInfo method)
        {
            ParameterInfo[] methodParams = method.GetParameters();
            // For one-parameter methods, the single slot holds the Param value read with the
            // getter that matches the declared type exactly.
            Object[] input = new Object[1];
            if (methodParams.Length == 0)
            {
                // MethodInfo.Invoke accepts null as the argument list of a parameterless method.
                input = null;
            }
            else if (typeof(int) == methodParams[0].ParameterType)
            {
                input[0] = request.GetInt(KEY_PARAM);
            }
            else if (typeof(String) == methodParams[0].ParameterType)
            {
                input[0] = request.GetString(KEY_PARAM);
            }
            else if (typeof(Byte[]) == methodParams[0].ParameterType)
            {
                input[0] = request.GetByteArray(KEY_PARAM);
            }
            else
            {
                // Any other declared type, such as long or object, is rejected here even though
                // the method was registered; the client receives this as an error.
                throw new Exception(string.Format("Don't know how to marshal input type {0}", methodParams[0].ParameterType));
            }

            return input;
        }

        private void SendOutputToClient_(IntPtr client, Object output, Type outputType)
        {
            // Void methods send no response at all: a successful call gives the client nothing
            // back, while a failed one produces an Error message.
            if (typeof(void) == outputType)
            {
                return;
            }

            using (MessageHandle response = new MessageHandle(MessageType.Response))
            {
                if (typeof(int) == outputType)
                {
                    // Unboxes the boxed int that Invoke returned.
                    response.Message.SetInt(KEY_RESULT, (int)output);
                }
                else if (typeof(String) == outputType)
                {
                    response.Message.SetString(KEY_RESULT, (string)output);
                }
                else if (typeof(Byte[]) == outputType)
                {
                    response.Message.SetByteArray(KEY_RESULT, (Byte[])output);
                }
                else
                {
                    // Raised after the method has already run, so its effects stand and the client
                    // gets an error instead of the result.
                    throw new Exception(string.Format("Don't know how to marshal output type {0}", outputType));
                }

                SendToClient(client, response.Message);
            }
        }

        private void SendException_(IntPtr client, Exception e)
        {
            // The full exception text, with its stack trace, goes only to the trace; the client
            // receives just e.Message.
            tracer_.Error("Failed with: {0}", e.ToString());

            using (MessageHandle message = new MessageHandle(MessageType.Error))
            {
                message.Message.SetString(KEY_ERROR, e.Message);

                // Send failures are logged and swallowed because this runs inside catch blocks and
                // must not throw out of request handling.
                try
                {
                    SendToClient(client, message.Message);
                }
                catch (Exception sendException)
                {
                    tracer_.Error("Failed sending response with: {0}", sendException.ToString());
                }
            }
        }

        /// <summary>
        /// Pairs a plugin instance with its executable methods keyed by name; built once at
        /// registration, so requests do no attribute scanning.
        /// </summary>
        private class PluginInfo
        {
            public PluginInfo(IPlugin plugin, IDictionary<String, MethodInfo> methods)
            {
                plugin_ = plugin;
                methods_ = methods;
            }

            #region Ctor Params

            public IPlugin Plugin
            {
                get { return plugin_; }
            }

            public IDictionary<String, MethodInfo> Methods
            {
                get { return methods_; }
            }

            #endregion

            private IPlugin plugin_;
            private IDictionary<String, MethodInfo> methods_;
        }

        private Tracer tracer_;
        private IDictionary<string, PluginInfo> plugins_;
        /// <summary>
        /// The writer side serves AddPlugin and RemovePlugin, and the reader side is taken per
        /// request, so several requests can hold it at once.
        /// </summary>
        private ReaderWriterLock pluginLock_;

        #endregion
    }
}
