#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core
{
    /// <summary>
    /// Turns task XML elements into ITask objects through reflection. The element name, minus an
    /// optional "Task" suffix, selects the type. TaskRef elements are resolved against the named
    /// entries under /Config.
    /// </summary>
    public static class TaskFactory
    {
        /// <summary>
        /// Wraps a node list in a new Batch; comment nodes are skipped, while any other non-element
        /// node reaches Create as null.
        /// </summary>
        public static ITask Create(XmlElement configElement, XmlNodeList nodesList, TaskContext context)
        {
            Batch batch = new Batch(context);

            foreach (XmlNode node in nodesList)
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    batch.AddTask(Create(configElement, node as XmlElement, context));
                }
            }
            return batch;
        }

        public static ITask Create(XmlElement configElement, XmlElement element, TaskContext context)
        {
            Tracer tracer = context.RuntimeTracer;

            tracer.Info("Creating '{0}'.", element.Name);
            // Only one level of indirection is allowed. A TaskRef that points at another TaskRef
            // is rejected, which also prevents reference cycles.
            if (IsReferenceElement_(element))
            {
                // We use the general configuration element name as TaskRef name itself, there is case sensitivity
                string name = element.Attributes[AttributeReference].Value;

                tracer.Debug("\tIs a reference element to '{0}', getting the referenced task.", name);

                element = GetElementByName_(configElement, name);
                if (IsReferenceElement_(element))
                {
                    Exception e =
                        new InvalidDataException("The element contains prohibited reference element to a reference element!");
                    tracer.Error(e);
                    throw e;
                }
            }

            // The assembly is resolved before the type, so an Assembly attribute lets a task live
            // outside this library.
            Assembly assembly = GetTaskAssembly_(element, tracer);
            ITask retVal = null;

            try
            {
                string taskName = TaskNameFromElementName_(element.Name);

                Type taskType = Task.GetType(taskName, assembly);

                // Batch types need the config element as an extra constructor argument, so that
                // their children can resolve TaskRef entries.
                if (IsTypeOrSubclassOf_(taskType, typeof (Batch)))
                {
                    retVal = CreateBatch_(assembly, taskType, configElement, element, context);
                }
                else
                {
                    retVal = CreateTask_(assembly, taskType, element, context);
                }
            }
            catch (Exception e)
            {
                tracer.Error(e);
                throw e;
            }

            return retVal;
        }

        private static bool IsTypeOrSubclassOf_(Type actuaType, Type expectedType)
        {
            return actuaType.IsSubclassOf(expectedType) || actuaType == expectedType;
        }

        /// <summary>
        /// For example, "CompressTask" becomes "Compress" and "Compress" stays as it is. Only the
        /// first occurrence of "Task" is searched, so "TaskListTask" becomes an empty name.
        /// </summary>
        private static string TaskNameFromElementName_(string elementName)
        {
            if (!elementName.EndsWith(TaskElementPostFix))
            {
                return elementName;
            }

            return elementName.Remove(elementName.IndexOf(TaskElementPostFix, 0));
        }

        private static ITask CreateTask_(Assembly assembly, Type taskType, XmlElement element, TaskContext context)
        {
            // This won't create a sub-batch in this case.
            return CreateObject_(assembly, taskType, element, context) as Task;
        }

        private static ITask CreateBatch_(
                Assembly assembly,
                Type taskType,
                XmlElement configElement,
                XmlElement element,
                TaskContext context)
        {
            return CreateObject_(assembly, taskType, configElement, element, context) as Batch;
        }

        /// <summary>
        /// The constructor is chosen from the runtime types of the arguments, so the task type must
        /// declare a constructor with exactly those parameter types. An argument of a derived type
        /// does not match a constructor that declares its base type, and a null argument throws in
        /// GetType.
        /// </summary>
        private static object CreateObject_(Assembly assembly, Type taskType, params object[] parameters)
        {
            Type[] parameterTypes = Array.ConvertAll(parameters, o => o.GetType());

            ConstructorInfo constructorInfo = taskType.GetConstructor(parameterTypes);

            if (null == constructorInfo)
            {
                string requestedTypesString = string.Empty;
                foreach (Type paramsType in parameterTypes)
                {
                    requestedTypesString += "," + paramsType.Name;
                }

                // The types are listed comma-prefixed, e.g. ",XmlElement,TaskContext".
                throw new InvalidOperationException(string.Format("The given type {0} does not implementing constructor that takes the following types:{1}",
                    taskType.Name, requestedTypesString));
            }

            return constructorInfo.Invoke(parameters);
        }

        // Extracting the task's assembly to load
        private static Assembly GetTaskAssembly_(XmlElement element, Tracer tracer)
        {
            try
            {
                if (element.HasAttribute(AttributeAssembly))
                {
                    string assemblyFile = element.Attributes[AttributeAssembly].Value;
                    tracer.Info("\tLoading Assembly '{0}'", assemblyFile);

                    string fullAssemblyFile;

                    // Seeking the file as-is (full/relative path),
                    // if not found try in the same location as this assembly
                    if (File.Exists(assemblyFile))
                    {
                        fullAssemblyFile = new FileInfo(assemblyFile).FullName;
                    }
                    else
                    {
                        // Relative names that do not resolve from the working directory are looked
                        // up next to this library's file.
                        fullAssemblyFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                                                    assemblyFile);
                    }

                    if (!File.Exists(fullAssemblyFile))
                    {
                        throw new InvalidDataException(string.Format("The assembly '{0}' does not exist!", assemblyFile));
                    }

                    return Assembly.LoadFile(fullAssemblyFile);
                }
            }
            catch (Exception e)
            {
                // A missing or unloadable assembly is only traced, and the task type is then
                // looked up in the calling assembly.
                tracer.Error(e);
                // Fall through in order to use the default Load procedure
            }

            // Use the calling assembly by default
            return Assembly.GetCallingAssembly();
        }

        private static XmlElement GetElementByName_(XmlElement configElement, string elementName)
        {
            // The name is inserted into the XPath unescaped, so a name containing a single quote
            // breaks the query. The absolute path searches the owning document's root Config
            // element, not just configElement's children.
            string xpath = string.Format("/Config/*[@Name='{0}']", elementName);
            XmlNodeList nodeList = configElement.SelectNodes(xpath);
            // Both zero matches and duplicate names are rejected.
            if (nodeList.Count != 1)
            {
                throw new InvalidDataException(String.Format("Found {0} elements with the name '{1}', expected one!",
                                                             nodeList.Count, elementName));
            }

            return nodeList[0] as XmlElement;
        }

        private static bool IsReferenceElement_(XmlElement element)
        {
            return element.Name == ElementTaskRef;
        }

        #region Attributes and Elements configuration (load from Config)

        // Task's name idealy should be identical to its element's name:
        // <TaskName Name="..." />
        // <ConcreteTaskNameTask Name="..." />    -- without the 'Task' postfix making it comfirtable to write code
        // <TaskRef RefName="..." />              -- used to allow refering other elements within the chain --
        //                                           there is no need to check the type until now

        private const string TaskElementPostFix = "Task";
        private const string ElementTaskRef = "TaskRef";
        private const string AttributeReference = "RefName";
        private const string AttributeName = "Name";
        private const string AttributeAssembly = "Assembly";

        #endregion
    }
}
