/*
 * Converts installer request and response objects to and from JSON by loading the Json.NET
 * assembly from bytes held in the project resources and calling its JsonConvert class through
 * reflection, so the build needs no compile-time reference to the library. Each converting method
 * repeats the same steps: load the assembly, find the JsonConvert type, pick the one non-generic
 * SerializeObject(object) or DeserializeObject(string, Type) overload, and invoke it statically.
 * Every exception is swallowed, so callers see failure only as an empty string from the
 * serializers or null from the deserializers. The methods share no state, and their calls need no
 * particular order.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Net.Mail;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    using GrapeCity.Installers.EvteVexWebInstaller.Containers;
    using System.Linq;
    using Properties;
    using System.Windows;

    internal static class JsonConvertOps
    {

        #region Internal Methods

        /// <summary>
        /// Turns the transaction info into JSON text. The result is an empty string when
        /// JsonConvert is missing, the overload lookup fails, or any step throws.
        /// </summary>
        internal static string SerializeTransInfo(TransactionInfo transInfo)
        {
            string jsonTransInfo = string.Empty;
            var serializeRefPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "Newtonsoft.Json.dll");
            try
            {
                // Assembly.Load(byte[]) reads the library from the embedded resource bytes rather
                // than from a file beside the installer.
                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType == null)
                    return jsonTransInfo;


                // The parameter list must be exactly one System.Object. This selects
                // SerializeObject(object) and rules out the overloads that also take formatting,
                // converters or settings.
                var parameterTypes = new Type[] { Type.GetType("System.Object") };

                // Single throws when zero or several overloads match. That exception lands in the
                // catch below, so the method then returns the empty string.
                var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(i => i.Name.Equals("SerializeObject", StringComparison.InvariantCulture))
                    .Where(i => i.IsGenericMethod == false)
                    .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                    .Single();


                if (methodInfo == null)
                    return jsonTransInfo;

                var parameters = new object[] { transInfo };
                // The target is null because SerializeObject is static. The JSON string comes back
                // boxed as object.
                var jsonValue = methodInfo.Invoke(null, parameters);
                if (jsonValue != null)
                    jsonTransInfo = jsonValue.ToString();
            }
            catch { } // For full-trust, silence all exceptions
            return jsonTransInfo;
        }

        /// <summary>
        /// Parses a JSON login reply into a LoginResponse. It returns null when the type lookup
        /// fails, when parsing throws, or when the result cannot be cast to LoginResponse.
        /// </summary>
        internal static LoginResponse DeserializeLoginInfo(string serializedInfo)
        {
            var serializeRefPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "Newtonsoft.Json.dll");
            try
            {
                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType == null)
                    return null;


                // Matching exactly (string, Type) picks the non-generic DeserializeObject. The
                // generic DeserializeObject<T> forms are filtered out, because they could not be
                // invoked without first closing them over a type.
                var parameterTypes = new Type[] { Type.GetType("System.String"), Type.GetType("System.Type") };

                var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(i => i.Name.Equals("DeserializeObject", StringComparison.InvariantCulture))
                    .Where(i => i.IsGenericMethod == false)
                    .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                    .Single();

                if (methodInfo == null)
                    return null;

                // The target type goes in as the second argument, so Json.NET builds a
                // LoginResponse from the text.
                var parameters = new object[] { serializedInfo, typeof(LoginResponse) };
                var loginResponse = methodInfo.Invoke(null, parameters);
                // A failed cast throws into the catch and gives null. A null result, as from the
                // JSON text null, casts to null without error.
                return (LoginResponse)loginResponse;
            }
            catch { } // For full-trust, silence all exceptions
            return null;
        }
        /// <summary>
        /// Follows the same reflection path as DeserializeLoginInfo but builds a
        /// RegistrationResponse. Any failure gives null.
        /// </summary>
        internal static RegistrationResponse DeserializeRegInfo(string regInfo)
        {
            var serializeRefPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "Newtonsoft.Json.dll");
            try
            {
                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType == null)
                    return null;


                var parameterTypes = new Type[] { Type.GetType("System.String"), Type.GetType("System.Type") };

                var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(i => i.Name.Equals("DeserializeObject", StringComparison.InvariantCulture))
                    .Where(i => i.IsGenericMethod == false)
                    .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                    .Single();

                if (methodInfo == null)
                    return null;

                // RegistrationResponse is the type Json.NET is asked to build from regInfo.
                var parameters = new object[] { regInfo, typeof(RegistrationResponse) };
                var registrationResponse = methodInfo.Invoke(null, parameters);
                return (RegistrationResponse)registrationResponse;
            }
            catch { } // For full-trust, silence all exceptions
            return null;
        }

        /// <summary>
        /// Serializes the customer registration request to JSON. It returns an empty string on any
        /// failure, exactly as SerializeTransInfo does.
        /// </summary>
        internal static string SerializeCustomerInfo(CustomerRegistrationRequest customer)
        {
            string jsonCustInfo = string.Empty;
            var serializeRefPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "Newtonsoft.Json.dll");
            try
            {
                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType == null)
                    return jsonCustInfo;


                var parameterTypes = new Type[] { Type.GetType("System.Object") };

                var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(i => i.Name.Equals("SerializeObject", StringComparison.InvariantCulture))
                    .Where(i => i.IsGenericMethod == false)
                    .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                    .Single();


                if (methodInfo == null)
                    return jsonCustInfo;

                // The request is the single object argument, which matches the
                // SerializeObject(object) signature chosen above.
                var parameters = new object[] { customer };
                var jsonValue = methodInfo.Invoke(null, parameters);
                if (jsonValue != null)
                    jsonCustInfo = jsonValue.ToString();
            }
            catch { } // For full-trust, silence all exceptions
            return jsonCustInfo;
        }

        /// <summary>
        /// Serializes the login request to JSON. An empty string signals that the lookup or the
        /// call failed.
        /// </summary>
        internal static string SerializeLoginInfo(LoginRequest login)
        {

            string jsonLoginInfo = string.Empty;
            var serializeRefPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                                                        "Newtonsoft.Json.dll");
            try
            {
                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType == null)
                    return jsonLoginInfo;


                var parameterTypes = new Type[] { Type.GetType("System.Object") };

                var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(i => i.Name.Equals("SerializeObject", StringComparison.InvariantCulture))
                    .Where(i => i.IsGenericMethod == false)
                    .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                    .Single();


                if (methodInfo == null)
                    return jsonLoginInfo;

                var parameters = new object[] { login };
                var jsonValue = methodInfo.Invoke(null, parameters);
                if (jsonValue != null)
                    jsonLoginInfo = jsonValue.ToString();
            }
            catch { } // For full-trust, silence all exceptions
            return jsonLoginInfo;
        }

        /// <summary>
        /// Serializes the machine info to JSON. It returns an empty string whenever reflection or
        /// serialization fails.
        /// </summary>
        internal static string SerializeMachineInfo(MachineInfo machineInfo)
        {
            string jsonMachineInfo = string.Empty;
            var serializeRefPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "Newtonsoft.Json.dll");
            try
            {
                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType == null)
                    return jsonMachineInfo;


                var parameterTypes = new Type[] { Type.GetType("System.Object") };

                var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(i => i.Name.Equals("SerializeObject", StringComparison.InvariantCulture))
                    .Where(i => i.IsGenericMethod == false)
                    .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                    .Single();


                if (methodInfo == null)
                    return jsonMachineInfo;

                var parameters = new object[] { machineInfo };
                var jsonValue = methodInfo.Invoke(null, parameters);
                if (jsonValue != null)
                    jsonMachineInfo = jsonValue.ToString();
            }
            catch { } // For full-trust, silence all exceptions
            return jsonMachineInfo;
        }

        internal static object DeserializeString(string src)
        {
            return null;
        }


        /// <summary>
        /// Pulls the access_token field out of a JSON token reply by deserializing it into an
        /// AccessToken container. It returns an empty string if any step fails or the container
        /// comes back null.
        /// </summary>
        internal static string GetToken(string response)
        {
            string webToken = string.Empty;
            try
            {
                var serializeRefPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "Newtonsoft.Json.dll");

                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType != null)
                {
                    var parameterTypes = new Type[] { Type.GetType("System.String"), Type.GetType("System.Type") };

                    var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                        .Where(i => i.Name.Equals("DeserializeObject", StringComparison.InvariantCulture))
                        .Where(i => i.IsGenericMethod == false)
                        .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                        .Single();

                    if (methodInfo != null)
                    {
                        // Type.GetType with a namespace-qualified name and no assembly name
                        // searches only the calling assembly and mscorlib. AccessToken must
                        // therefore live in this assembly for the lookup to succeed.
                        var containerTyp = Type.GetType("GrapeCity.Installers.EvteVexWebInstaller.Containers.AccessToken");
                        var parameters = new object[] { response, containerTyp };

                        var tokenContainer = methodInfo.Invoke(null, parameters);
                        // Only access_token is read, so any other fields in the reply are ignored.
                        if (tokenContainer != null)
                            webToken = ((AccessToken)tokenContainer).access_token;
                    }
                }
            }
            catch (Exception) { }//silence exceptions for full trust

            return webToken;
        }

        /// <summary>
        /// Serializes the samples collection to JSON through the same SerializeObject(object) path.
        /// It returns "" on any failure.
        /// </summary>
        internal static string GetWritableSamples(C1Samples samples)
        {
            string jsonSamples = "";
            try
            {
                var jsonAssembly = Assembly.Load(Resources.Newtonsoft_Json);
                var jsonConvertType = jsonAssembly.GetType("Newtonsoft.Json.JsonConvert");
                if (jsonConvertType == null)
                    return "";


                var parameterTypes = new Type[] { Type.GetType("System.Object") };

                var methodInfo = jsonConvertType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(i => i.Name.Equals("SerializeObject", StringComparison.InvariantCulture))
                    .Where(i => i.IsGenericMethod == false)
                    .Where(i => i.GetParameters().Select(a => a.ParameterType).SequenceEqual(parameterTypes))
                    .Single();


                if (methodInfo == null)
                    return "";


                var parameters = new object[] { samples };
                var jsonValue = methodInfo.Invoke(null, parameters);
                if (jsonValue != null)
                    jsonSamples = jsonValue.ToString();
            }
            catch { } // For full-trust, silence all exceptions
            return jsonSamples;
        }

        #endregion
    }
}
