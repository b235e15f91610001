using System;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Welririx.Core.ConfigurationNew
{
    public class TypescriptDefinitionGenerator
    {
        /// <summary>
        /// Initializes an instance of the <see cref="TypescriptDefinitionGenerator"/> class.
        /// </summary>
        public TypescriptDefinitionGenerator()
        {
            // Keys are short type names without namespaces, so two types with the same Name in
            // different namespaces share one entry.
            types = new Dictionary<String, TypescriptInterface>();

            types.Add(typeof(Object).Name, new PrimitiveInterface("any"));
            types.Add(typeof(String).Name, new PrimitiveInterface("string"));
            types.Add(typeof(Boolean).Name, new PrimitiveInterface("boolean"));
            // Every numeric CLR type shares one "number" instance.
            PrimitiveInterface number = new PrimitiveInterface("number");
            types.Add(typeof(Int16).Name, number);
            types.Add(typeof(Int32).Name, number);
            types.Add(typeof(Int64).Name, number);
            types.Add(typeof(Double).Name, number);
            types.Add(typeof(Single).Name, number);
            types.Add(typeof(Decimal).Name, number);
        }


        /// <summary>
        /// Converts this interface to a string that can be inserted into a typescript definition file.
        /// </summary>
        /// <returns>The definition generated as a string.</returns>
        public override String ToString()
        {
            StringBuilder normal = new StringBuilder();
            StringBuilder enums = new StringBuilder();

            foreach (KeyValuePair<String, TypescriptInterface> entry in this.types)
            {
                TypescriptInterface value = entry.Value;

                // Only exact EnumInterface instances are put in the trailing enum section;
                // primitive, nullable and array entries render as empty strings.
                if (value.GetType() == typeof(EnumInterface))
                {
                    enums.Append(value.ToString());
                }
                else
                {
                    normal.Append(value.ToString());
                }
            }

            normal.Append(enums.ToString());

            return normal.ToString();
        }


        /// <summary>
        /// Converts a c# type into a typescript definition
        /// </summary>
        /// <param name="type">The type to convert</param>
        /// <returns>The typescript interface for that type</returns>
        public TypescriptInterface Convert(Type type)
        {
            String typeName = GetTypeName(type);

            // The type is registered before its members are converted (see below), so
            // self-referencing or cyclic types end up here instead of recursing forever.
            if (types.ContainsKey(typeName))
            {
                return types[typeName];
            }

            TypescriptInterface output;

            if (type.IsEnum)
            {
                output = new EnumInterface(type);
                types.Add(typeName, output);

                return output;
            }

            if (type.IsGenericType || type.IsArray)
            {
                // Only the first generic argument is used, so Dictionary<K,V> becomes Array<K>;
                // an array uses its element type.
                Type generic = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

                // Convert Nullable<T> to <primitive>?
                if (type.IsValueType && type.Name == "Nullable`1")
                {
                    // Nullable<T> maps straight to T's TypeScript name; optionality comes from the
                    // "?" that every field already gets.
                    String nullName = "Nullable+" + GetTypeName(generic);

                    if (types.ContainsKey(nullName))
                    {
                        return types[nullName];
                    }

                    output = new NullableInterface(this.Convert(generic));
                    types.Add(nullName, output);

                    return output;
                }

                // Convert any type that implements IEnumerable to an array.
                foreach (Type iface in type.GetInterfaces())
                {
                    // This tests whether an implemented interface itself extends IEnumerable, so
                    // List<T> qualifies by way of IEnumerable<T>.
                    if (null != iface.GetInterface("System.Collections.IEnumerable"))
                    {
                        String arrayName = "Array+" + GetTypeName(generic);

                        if (types.ContainsKey(arrayName))
                        {
                            return types[arrayName];
                        }

                        output = new ArrayInterface(this.Convert(generic));

                        // Converting the element type can recurse and register the same array key,
                        // so the key is checked again before adding to avoid an ArgumentException
                        // on a duplicate.
                        if (types.ContainsKey(arrayName))
                        {
                            return types[arrayName];
                        }

                        types.Add(arrayName, output);

                        return output;
                    }
                }
            }

            // For all other types, create a new and add it to the list.
            output = new TypescriptInterface(typeName, this);
            types.Add(typeName, output);

            // Fields are added before properties; if a name appears in both, the first one added
            // is kept.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            foreach (FieldInfo field in fields)
            {
                output.Add(field.Name, field.FieldType);
            }

            foreach (PropertyInfo property in properties)
            {
                output.Add(property.Name, property.PropertyType);
            }

            return output;
        }


        /// <summary>
        /// A generic type is named by its definition and its arguments, so a Box of Int32 becomes
        /// Box_Int32 and each instantiation gets a valid name and entry of its own.
        /// </summary>
        private static String GetTypeName(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.Name;
            }

            StringBuilder name = new StringBuilder(type.Name.Split('`')[0]);
            foreach (Type argument in type.GetGenericArguments())
            {
                name.Append("_").Append(GetTypeName(argument));
            }
            return name.ToString();
        }


        internal Dictionary<String, TypescriptInterface> types;


        /// <summary>
        /// Represents a typesript interface
        /// </summary>
        public class TypescriptInterface
        {
            private Dictionary<string, TypescriptInterface> fields;


            internal string name { get; set; }
            private TypescriptDefinitionGenerator converter { get; set; }


            internal TypescriptInterface(String name, TypescriptDefinitionGenerator converter)
            {
                this.fields = new Dictionary<string, TypescriptInterface>();
                this.converter = converter;
                this.name = name;
            }


            /// <summary>
            /// Adds a new field to this interface
            /// </summary>
            /// <param name="name">The name of the field</param>
            /// <param name="type">The type of the field</param>
            internal TypescriptInterface Add(String name, Type type)
            {
                // A duplicate name is ignored, so the first type added for a name wins.
                if (fields.ContainsKey(name))
                {
                    return this;
                }

                this.fields.Add(name, converter.Convert(type));
                return this;
            }


            /// <summary>
            /// Converts this interface to a string that can be inserted into a typescript definition file.
            /// </summary>
            /// <returns>The definition generated as a string.</returns>
            public override String ToString()
            {
                StringBuilder output = new StringBuilder();
                output.AppendFormat("interface {0} {{\n", this.name);

                foreach (String fieldName in this.fields.Keys)
                {
                    // Every member is written as optional, and only the target's name is used, so
                    // nested types are referenced by name and defined at the top level.
                    output.AppendFormat("\t{0}?: {1};\n", fieldName, this.fields[fieldName].name);
                }

                output.AppendFormat("}}\n\n");

                return output.ToString();
            }
        }


        /// <summary>
        /// Represents a primitive (non-interface) typescript type
        /// </summary>
        internal class PrimitiveInterface : TypescriptInterface
        {

            public PrimitiveInterface(String name)
                : base(name, null)
            {
                this.name = name;
            }

            public override String ToString()
            {
                return String.Empty;
            }
        }


        /// <summary>
        /// Represents a nullable typescript type
        /// </summary>
        internal class NullableInterface : TypescriptInterface
        {

            public NullableInterface(TypescriptInterface type)
                : base("", null)
            {
                this.name = String.Format("{0}", type.name);
            }

            public override String ToString()
            {
                return String.Empty;
            }
        }


        /// <summary>
        /// Represents an array typescript type
        /// </summary>
        internal class ArrayInterface : TypescriptInterface
        {

            public ArrayInterface(TypescriptInterface type)
                : base("", null)
            {
                this.name = String.Format("Array<{0}>", type.name);
            }

            public override String ToString()
            {
                return String.Empty;
            }
        }


        /// <summary>
        /// Represents an enumeration typescript type
        /// </summary>
        internal class EnumInterface : PrimitiveInterface
        {
            private Type type;


            public EnumInterface(Type type)
                : base(type.Name)
            {
                this.type = type;
            }


            public override String ToString()
            {
                StringBuilder output = new StringBuilder();
                output.AppendFormat("enum {0} {{\n", this.type.Name);

                foreach (object item in Enum.GetValues(type))
                {
                    // Values are written through Convert.ToInt32, so an underlying value outside
                    // the Int32 range, such as a large ulong or long, throws OverflowException.
                    output.AppendFormat("\t{0} = {1},\n", Enum.GetName(type, item), System.Convert.ToInt32(item));
                }

                output.AppendFormat("}}\n\n");

                return output.ToString();
            }
        }
    }
}
