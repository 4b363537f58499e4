/*
 * Resolves type names while a key file is deserialized. One legacy assembly-and-type pair is
 * mapped onto the Key type in the running assembly, and any type from an assembly with a different
 * simple name is rejected.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Welsavex.OCR.Processor
{
	internal sealed class AssemblyToAssemblyDeserializationBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type resolvedType = null;
			string legacyAssemblyName = "KeyFileGenerator, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
			string legacyTypeName = "KeyFileGenerator.Key";
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			// Only an exact full-name match is remapped. Another version or token of the legacy
			// assembly falls through and is rejected below.
			if (assemblyName == legacyAssemblyName && typeName == legacyTypeName)
			{
				assemblyName = executingAssembly.FullName;
				typeName = "Welsavex.OCR.Processor.Key";
			}
			if (!IsExecutingAssembly(assemblyName, executingAssembly))
			{
				throw new SerializationException(string.Format("Type '{0}' from assembly '{1}' is not permitted in a key file.", typeName, assemblyName));
			}
			resolvedType = executingAssembly.GetType(typeName);
			if (resolvedType == null)
			{
				throw new SerializationException(string.Format("Type '{0}' could not be resolved.", typeName));
			}
			return resolvedType;
		}

		private static bool IsExecutingAssembly(string assemblyName, Assembly executingAssembly)
		{
			try
			{
				// Compares simple names case-insensitively, ignoring version, culture and token. A
				// name that AssemblyName cannot parse counts as no match.
				return string.Equals(new AssemblyName(assemblyName).Name, executingAssembly.GetName().Name, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
