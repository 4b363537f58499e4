using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Welsavex.OCR.Definitions;
using Welsavex.Ocr;

namespace Welsavex.OCR.Manager
{
    internal sealed class AssemblyToAssemblyDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;

            // For each assemblyName/typeName that you want to deserialize to
            // a different type, set typeToDeserialize to the desired type.
            String fromAssemblyName =
                "KeyFileGenerator, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
            String fromTypeName =
                "KeyFileGenerator.Key";

            if (assemblyName == fromAssemblyName && typeName == fromTypeName) 
            {
                // To use a type from a different assembly version, 
                // change the version number and/or the assembly name.
                assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                typeName = "Welsavex.OCR.Manager.Key";
            }
            // The following line of code returns the type. 
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}",
                typeName, assemblyName));

            if (typeToDeserialize == null || !IsPermittedType(typeToDeserialize))
            {
                throw new SerializationException(String.Format("Type {0}, {1} is not permitted in a key file.",
                    typeName, assemblyName));
            }

            return typeToDeserialize;
        }

        private static bool IsPermittedType(Type type)
        {
            while (type.IsArray)
            {
                type = type.GetElementType();
            }

            if (type.Assembly == typeof(Key).Assembly)
            {
                return true;
            }

            return type.Assembly == typeof(object).Assembly && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(Decimal) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Version));
        }
    }
}
