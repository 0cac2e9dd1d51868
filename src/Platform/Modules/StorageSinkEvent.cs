/*
 * Carries a storage request as a sink event: an action code plus up to two string arguments, with
 * optional type descriptors and assembly names attached afterwards through setters. GetDescriptor
 * registers the class under the name "StorageSinkEvent", and the Result flag inherited from
 * PlatformSinkEvent can report the outcome.
 */
using System;
using AgentService.Platform;
using System.Reflection;

namespace AgentService.Platform.Modules
{
    public class StorageSinkEvent : PlatformSinkEvent
    {
        private StorageActions action;
        private string param;
        private string param2;

        /// <summary>
        /// Both arrays start null because no constructor sets them, so a consumer must check for
        /// null before reading Types or Assemblies.
        /// </summary>
        private TypeDescriptor[] types;
        private AssemblyName[] assemblies;

        public StorageActions Action
        {
            get { return action; }
            set { action = value; }
        }

        public string Param
        {
            get { return param; }
            set { param = value; }
        }

        public string Param2
        {
            get { return param2; }
            set { param2 = value; }
        }

        public TypeDescriptor[] Types
        {
            get { return types; }
            set { types = value; }
        }

        public AssemblyName[] Assemblies
        {
            get { return assemblies; }
            set { assemblies = value; }
        }

        public StorageSinkEvent(StorageActions action, string param, string param2)
        {
            this.action = action;
            this.param = param;
            this.param2 = param2;
        }

        /// <summary>
        /// The overloads that take fewer arguments leave the omitted strings null.
        /// </summary>
        public StorageSinkEvent(StorageActions action, string param)
        {
            this.action = action;
            this.param = param;
        }

        public StorageSinkEvent(StorageActions action)
        {
            this.action = action;
        }

        public static EventSinkDescriptor GetDescriptor()
        {
            return new EventSinkDescriptor("StorageSinkEvent", typeof(StorageSinkEvent));
        }
    }
}
