using Microsoft.Extensions.AI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;

namespace Welvidex.AIAssistant.Core.API
{
    public class WelvidexAITool
    {
        private Delegate _method;
        private string _name;
        private string _description;
        public Delegate Method => _method;
        public string Name => _name;
        public string Description => _description;

        // Pattern for valid tool names
        private static readonly Regex s_validNamePattern = new(@"^[a-zA-Z0-9_-]{1,64}$", RegexOptions.Compiled);
        public WelvidexAITool(Delegate method,
                      string name,
                      string description)
        {
            _method = method ?? throw new ArgumentNullException(nameof(method));
            _name = s_validNamePattern.IsMatch(name ?? throw new ArgumentNullException(nameof(name))) ? name : throw new ArgumentException("", nameof(name));
            _description = description ?? throw new ArgumentNullException(nameof(description)); ;
        }

        /// <summary>
        /// Creates an AIFunction for use with ChatClientBuilder.UseFunctionInvocation().
        /// This allows the AI client to automatically invoke the function with parameters.
        /// </summary>
        /// <returns>An AIFunction that can be used in ChatOptions.Tools</returns>
        public AIFunction CreateAIFunction()
        {
            var options = new AIFunctionFactoryOptions
            {
                Name = _name,
                Description = _description,
          
                SerializerOptions = BuildPolymorphicOptions(_method.Method),
                
              
                JsonSchemaCreateOptions = new AIJsonSchemaCreateOptions
                {

              TransformSchemaNode = (context, schema) =>
                  {
                      // Read the [JsonPolymorphic] attribute from the parameter type.
                      var typeInfo = context.TypeInfo;
                      var paramType = typeInfo?.Type;
                      if (paramType == null) return schema;

                      var attrInfo = ReadPolymorphicAttribute(paramType);
                      if (attrInfo == null) return schema;

                      return BuildAnyOfSchema(paramType, attrInfo.Value.discriminatorPropertyName);
                  }
                }
            };

            return AIFunctionFactory.Create(_method, options);
        }

        /// <summary>
        /// Reads [JsonPolymorphic] from a type using property name lookup.
        /// </summary>
        private static (string discriminatorPropertyName, bool failOnUnknown, int unknownDerivedTypeHandling)?
            ReadPolymorphicAttribute(Type type)
        {
            foreach (var attr in type.GetCustomAttributes(inherit: false))
            {
                if (attr.GetType().Name != "JsonPolymorphicAttribute") continue;
                var attrType = attr.GetType();
                var discProp  = attrType.GetProperty("TypeDiscriminatorPropertyName")?.GetValue(attr) as string ?? "$type";
                var failVal   = attrType.GetProperty("FailWhenDiscriminatorNotRegistered")?.GetValue(attr);
                var unknownVal = attrType.GetProperty("UnknownDerivedTypeHandling")?.GetValue(attr);
                return (discProp,
                        failVal is bool fb && fb,
                        unknownVal != null ? Convert.ToInt32(unknownVal) : 0);
            }
            return null;
        }

        /// <summary>
        /// Reads [JsonDerivedType] attributes from a type using property name lookup.
        /// </summary>
        private static List<(Type derivedType, object discriminatorValue)> ReadDerivedTypeAttributes(Type type)
        {
            var result = new List<(Type, object)>();
            foreach (var attr in type.GetCustomAttributes(inherit: false))
            {
                if (attr.GetType().Name != "JsonDerivedTypeAttribute") continue;
                var attrType  = attr.GetType();
                var derivedType = attrType.GetProperty("DerivedType")?.GetValue(attr) as Type;
                var discValue = attrType.GetProperty("TypeDiscriminator")?.GetValue(attr);
                if (derivedType != null)
                    result.Add((derivedType, discValue));
            }
            return result;
        }

        /// <summary>
        /// Returns true if the member carries [JsonIgnore].
        /// </summary>
        private static bool HasJsonIgnoreAttribute(System.Reflection.MemberInfo member)
        {
            return member.GetCustomAttributes(inherit: false)
                         .Any(a => a.GetType().Name == "JsonIgnoreAttribute");
        }

        /// <summary>
        /// Returns the [JsonPropertyName] value for a member, or null if absent.
        /// </summary>
        private static string ReadJsonPropertyName(System.Reflection.MemberInfo member)
        {
            foreach (var attr in member.GetCustomAttributes(inherit: false))
            {
                if (attr.GetType().Name != "JsonPropertyNameAttribute") continue;
                return attr.GetType().GetProperty("Name")?.GetValue(attr) as string;
            }
            return null;
        }

        /// <summary>
        /// Builds JsonSerializerOptions with a modifier that sets polymorphism options
        /// on exactly those parameter types that carry [JsonPolymorphic].
        /// </summary>
        private static JsonSerializerOptions BuildPolymorphicOptions(MethodInfo method)
        {
            // Collect the concrete parameter types that have polymorphic dispatch
            var polymorphicTypes = method.GetParameters()
                .Select(p => p.ParameterType)
                .Where(t => ReadPolymorphicAttribute(t) != null)
                .ToList();

            var resolver = new DefaultJsonTypeInfoResolver();
            if (polymorphicTypes.Count > 0)
            {
                resolver.Modifiers.Add(typeInfo =>
                {
                    // Only apply per-type — not to every type in the graph
                    if (typeInfo.Kind != JsonTypeInfoKind.Object) return;
                    if (!polymorphicTypes.Contains(typeInfo.Type)) return;

                    var attrInfo = ReadPolymorphicAttribute(typeInfo.Type);
                    if (attrInfo == null) return;

                    var polymorphism = new JsonPolymorphismOptions
                    {
                        TypeDiscriminatorPropertyName = attrInfo.Value.discriminatorPropertyName,
                        IgnoreUnrecognizedTypeDiscriminators = attrInfo.Value.failOnUnknown,
                        UnknownDerivedTypeHandling = (System.Text.Json.Serialization.JsonUnknownDerivedTypeHandling)attrInfo.Value.unknownDerivedTypeHandling,
                    };

                    foreach (var (derivedType, derivedDiscValue) in ReadDerivedTypeAttributes(typeInfo.Type))
                    {
                        if (derivedDiscValue is string discStr)
                            polymorphism.DerivedTypes.Add(new JsonDerivedType(derivedType, discStr));
                        else if (derivedDiscValue is int discInt)
                            polymorphism.DerivedTypes.Add(new JsonDerivedType(derivedType, discInt));
                        else
                            polymorphism.DerivedTypes.Add(new JsonDerivedType(derivedType));
                    }

                    typeInfo.PolymorphismOptions = polymorphism;
                });
            }

            // Arguments are read under the names the schema gives them (BuildVariantSchema).
            return new JsonSerializerOptions { TypeInfoResolver = resolver, PropertyNamingPolicy = JsonNamingPolicy.KebabCaseLower };
        }



        /// <summary>
        /// Builds a {"anyOf":[ ...derived schemas... ]} node for the given base type.
        /// </summary>
        private static JsonNode BuildAnyOfSchema(Type baseType, string discriminatorProp)
        {
            var anyOfArray = new JsonArray();

            foreach (var (derivedType, discValue) in ReadDerivedTypeAttributes(baseType))
            {
                var discStr = discValue?.ToString();
                if (discStr == null) continue;

                // An integer discriminator is read as a JSON number (BuildPolymorphicOptions).
                var schema = BuildVariantSchema(derivedType, discriminatorProp, discValue is int discInt ? JsonValue.Create(discInt) : JsonValue.Create(discStr));
                anyOfArray.Add(schema);
            }

            // Wrap in { "type": "object", "required": [...], "anyOf": [...] }
            var root = new JsonObject();
            root["type"] = "object";
            root["required"] = new JsonArray(JsonValue.Create(discriminatorProp));
            root["anyOf"] = anyOfArray;

            return root;
        }

        /// <summary>
        /// Builds the JSON schema for a single derived type.
        /// Includes the discriminator const plus the public instance properties declared
        /// along the type hierarchy, most-derived first, skipping those marked [JsonIgnore].
        /// </summary>
        private static JsonObject BuildVariantSchema(Type derivedType,
            string discriminatorProp, JsonValue discriminatorValue)
        {
            var prop = new JsonObject();
            prop[discriminatorProp] = new JsonObject
            {
                ["const"] = discriminatorValue
            };

            // Walk the full type hierarchy, most-derived first.
            var seen = new System.Collections.Generic.HashSet<string>();
            for (var t = derivedType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // Skip [JsonIgnore] properties.
                    if (HasJsonIgnoreAttribute(p)) continue;

                    var jsonName = ReadJsonPropertyName(p) ?? JsonNamingPolicy.KebabCaseLower.ConvertName(p.Name);
                    if (jsonName == discriminatorProp) continue;   // already declared above
                    if (!seen.Add(jsonName)) continue;             // already seen in hierarchy walk

                    prop[jsonName] = GetTypeSchema(p.PropertyType);
                }
            }

            var result = new JsonObject();
            result["properties"] = prop;
            return result;
        }

        // The naming of BuildPolymorphicOptions, under which the properties' values are read.
        private static readonly JsonSerializerOptions s_propertySchemaOptions = new() { TypeInfoResolver = new DefaultJsonTypeInfoResolver(), PropertyNamingPolicy = JsonNamingPolicy.KebabCaseLower };

        private static JsonNode GetTypeSchema(System.Type t)
        {
            var underlying = Nullable.GetUnderlyingType(t);
            bool isNullable = underlying != null;
            Type effectiveType = underlying ?? t;

            string typeName = effectiveType == typeof(string) ? "string"
                : effectiveType == typeof(bool) ? "boolean"
                : (effectiveType == typeof(double) || effectiveType == typeof(float) || effectiveType == typeof(decimal)) ? "number"
                : (effectiveType == typeof(int) || effectiveType == typeof(long) || effectiveType == typeof(short)
                    || effectiveType == typeof(uint) || effectiveType == typeof(ulong) || effectiveType == typeof(ushort)
                    || effectiveType == typeof(byte)) ? "integer"
                : null;

            // Enums, lists and nested objects: the schema of the names and values the arguments are read with.
            if (typeName == null)
                return JsonNode.Parse(AIJsonUtilities.CreateJsonSchema(t, serializerOptions: s_propertySchemaOptions).GetRawText());

            if (isNullable)
            {
                // Nullable: ["<type>", "null"]
                return new JsonObject
                {
                    ["type"] = new JsonArray(JsonValue.Create(typeName), JsonValue.Create("null"))
                };
            }

            return new JsonObject { ["type"] = JsonValue.Create(typeName) };
        }
    }
}
