using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;

namespace AgentService.Platform
{
	/// <summary>
	/// Virtual assembly binder
	/// Used to bind types dynamically without knowing of the assembly
	/// </summary>
	public class ASBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)   
		{
			Type typeToDeserialize = null;   
			// Only the simple name is compared, so version, culture and public key token in
			// assemblyName are ignored.
			string assemblySimpleName = assemblyName.Split(',')[0];
			//an assembly already loaded needs no loading
			foreach(Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
				if(loaded.GetName().Name == assemblySimpleName) return loaded.GetType(typeName);
			
			//Search all assemblies in the current executing directory
			string[] files = Directory.GetFiles(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath),"*.dll");
			ArrayList assemblies = new ArrayList();
			// On every call that misses a loaded assembly, each DLL beside the executing assembly
			// is loaded before names are compared; a file that is not an assembly makes LoadFrom
			// throw.
			foreach(string file in files)
				assemblies.Add(Assembly.LoadFrom(file));
			
			foreach(Assembly assem in assemblies) 
			{     
				if(assemblySimpleName == assem.FullName.Split(',')[0])     
				{       
					typeToDeserialize = assem.GetType(typeName);       
					break;     
				}   
			}   
			// This is null when nothing matches or the type is absent, and the formatter then
			// falls back to its default binding.
			return typeToDeserialize;
		}
	} // ASBinder
}
