using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AgentService.Agent;
using AgentService.Agent.Behaviour;

namespace AgentService.Platform.Modules.Default
{
	/// <summary>
	/// The default storage module: a bank of the agent assemblies uploaded to the platform.
	/// The assemblies are kept in the platform's base folder, where the agent factory loads them,
	/// and the bank's list of them in the module's file in the core modules configuration folder.
	/// </summary>
	public class StorageModule : DefaultModule, IStorageModule
	{
		private string bankFile;
		private string folder;
		/// <summary>
		/// This holds the file names, without folders, of the banked assemblies in upload order. It
		/// is also the lock object for every change to the list and the bank file.
		/// </summary>
		private List<string> stored = new List<string>();

		public StorageModule() : base("DefaultStorage", "stores the agent assemblies in the platform folder", ModuleCategory.STORAGE)
		{
		}

		protected override bool OnAttach()
		{
			folder = context.PlatformBaseDir;
			// The bank file is the module's ConfigFile, or storage.conf if none, under the core
			// configuration path below the base folder.
			bankFile = Path.Combine(Path.Combine(folder, context.PlatformCoreConfPath), info.ConfigFile ?? "storage.conf");
			lock (stored)
			{
				stored.Clear();
				// A missing bank file means an empty bank. Names are trimmed and blank lines
				// skipped.
				if (File.Exists(bankFile))
					foreach (string line in File.ReadAllLines(bankFile))
						if (line.Trim().Length > 0) stored.Add(line.Trim());
			}
			return true;
		}

		private void save()
		{
			// This rewrites the whole list. Callers hold the lock on stored.
			File.WriteAllLines(bankFile, stored.ToArray());
		}

		private Assembly load(string file)
		{
			// LoadFrom loads into the current domain, and an assembly stays loaded there after its
			// file is removed.
			return Assembly.LoadFrom(Path.Combine(folder, file));
		}

		public bool ClearStorage()
		{
			lock (stored)
			{
				// The loop runs over a copy because RemoveAssembly removes from stored; the lock
				// is reentrant. The result is true only if every entry went.
				foreach (string file in stored.ToArray())
					RemoveAssembly(file);
				return stored.Count == 0;
			}
		}

		/// <summary>
		/// Copies an assembly into the bank
		/// </summary>
		public bool AddAssembly(string path, bool bReplaceIfExists)
		{
			// Only the file name is banked, so two paths ending in the same file name are the same
			// entry.
			string file = Path.GetFileName(path);
			lock (stored)
			{
				try
				{
					if (!File.Exists(path))
						return Fail("assembly " + path + " does not exist");
					if (stored.Contains(file) && !bReplaceIfExists)
						return Fail("assembly " + file + " is already stored");
					// A file that is not an assembly throws here and becomes a failure before
					// anything is copied.
					AssemblyName.GetAssemblyName(path);
					string target = Path.Combine(folder, file);
					// A path already inside the base folder is only registered, since copying a
					// file onto itself would fail.
					if (Path.GetFullPath(path) != Path.GetFullPath(target))
						File.Copy(path, target, true);
					// On replace, the entry keeps its place; the list is saved either way.
					if (!stored.Contains(file)) stored.Add(file);
					save();
					return true;
				}
				catch (Exception e)
				{
					return Fail("cannot store assembly " + path + ": " + e.Message, e);
				}
			}
		}

		/// <summary>
		/// Removes an assembly from the bank, by its file or simple name
		/// </summary>
		public bool RemoveAssembly(string name)
		{
			string file = find(name);
			lock (stored)
			{
				if (file == null)
					return Fail("assembly " + name + " is not stored");
				// The entry leaves the list and the bank file before the file is deleted. A file
				// still in use, such as one loaded by LoadFrom, raises an IOException that is
				// ignored, so the assembly is unbanked anyway.
				stored.Remove(file);
				save();
				try
				{
					File.Delete(Path.Combine(folder, file));
				}
				catch (IOException) { }
				return true;
			}
		}

		public bool CopyAssembly(string name, string newPath)
		{
			string file = find(name);
			if (file == null)
				return Fail("assembly " + name + " is not stored");
			try
			{
				File.Copy(Path.Combine(folder, file), newPath, true);
				return true;
			}
			catch (Exception e)
			{
				return Fail(e.Message, e);
			}
		}

		private string find(string name)
		{
			// Any folder is dropped, and a name matches a stored file exactly or without its
			// extension, with the first match winning. For example, Agents and Agents.dll both
			// find Agents.dll.
			string file = Path.GetFileName(name);
			lock (stored)
			{
				foreach (string s in stored)
					if (s == file || Path.GetFileNameWithoutExtension(s) == file) return s;
			}
			return null;
		}

		/// <summary>
		/// Gets the descriptor of the stored template of the given type
		/// </summary>
		public TypeDescriptor GetAssemblyFor(string template)
		{
			AgentTemplateDescriptor descriptor = GetStoredAgentTemplateFor(template);
			// The failure is only recorded; null is still returned.
			if (descriptor == null)
				Fail("no stored assembly holds the agent template " + template);
			return descriptor;
		}

		public AssemblyName[] GetDependentAssemblies(string assemblyName)
		{
			string file = find(assemblyName);
			// Unknown names give an empty array; known ones are loaded to read their references.
			return file == null ? new AssemblyName[0] : load(file).GetReferencedAssemblies();
		}

		/// <summary>
		/// A platform alone has no other bank to synchronize with
		/// </summary>
		public bool Synchronize()
		{
			return true;
		}

		public AssemblyName[] GetStoredAssemblies()
		{
			List<AssemblyName> names = new List<AssemblyName>();
			foreach (string file in storedFiles())
				names.Add(AssemblyName.GetAssemblyName(Path.Combine(folder, file)));
			return names.ToArray();
		}

		private string[] storedFiles()
		{
			// This returns a snapshot, so callers can load assemblies without holding the lock.
			lock (stored) return stored.ToArray();
		}

		/// <summary>
		/// Lists the types of the stored assemblies (or of one of them) that the given test accepts
		/// </summary>
		private T[] types<T>(string assemblyName, Predicate<Type> accept, Func<Type, T> describe)
		{
			List<T> found = new List<T>();
			foreach (string file in storedFiles())
			{
				// With a name, only the file that find resolves it to is scanned; null scans every
				// stored file.
				if (assemblyName != null && find(assemblyName) != file) continue;
				// Only exported, non-abstract types count. IsSubclassOf leaves out the base type
				// itself.
				foreach (Type type in load(file).GetExportedTypes())
					if (!type.IsAbstract && accept(type)) found.Add(describe(type));
			}
			return found.ToArray();
		}

		public AgentTemplateDescriptor[] GetStoredAgentTemplates()
		{
			return GetStoredAgentTemplatesFor(null);
		}

		public AgentTemplateDescriptor GetStoredAgentTemplateFor(string typename)
		{
			// typename must be a full type name. If two assemblies export it, the first in bank
			// order wins.
			AgentTemplateDescriptor[] found = types(null, t => t.FullName == typename && t.IsSubclassOf(typeof(AgentTemplate)), t => new AgentTemplateDescriptor(t));
			return found.Length > 0 ? found[0] : null;
		}

		public AgentTemplateDescriptor[] GetStoredAgentTemplatesFor(string assemblyname)
		{
			return types(assemblyname, t => t.IsSubclassOf(typeof(AgentTemplate)), t => new AgentTemplateDescriptor(t));
		}

		public BehaviourDescriptor[] GetStoredBehaviours()
		{
			return GetStoredBehavioursFor(null);
		}

		public BehaviourDescriptor[] GetStoredBehavioursFor(string assemblyname)
		{
			return types(assemblyname, t => t.IsSubclassOf(typeof(Behaviour)), t => new BehaviourDescriptor(t));
		}

		public KnowledgeDescriptor[] GetStoredKnowledges()
		{
			return GetStoredKnowledgesFor(null);
		}

		public KnowledgeDescriptor[] GetStoredKnowledgesFor(string assemblyname)
		{
			return types(assemblyname, t => t.IsSubclassOf(typeof(AgentService.Agent.Knowledge.Knowledge)), t => new KnowledgeDescriptor(t));
		}
	}
}
