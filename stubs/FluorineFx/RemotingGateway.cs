// Stand-in for FluorineFx's remoting gateway (FluorineFx is not served): a plain HTTP handler, no AMF.
// A request names a [RemotingService] class by its full type name (any loaded or bin assembly), one of its
// public methods and the arguments as a JSON array (request values "service", "method", "args"); an object
// argument such as a Session is given as a JSON object of its properties. The answer is JSON
// {"result": ...} (a ByteArray as Base64 of its bytes), or HTTP 500 with {"error": "..."}.
using System;
using System.IO;
using System.Reflection;
using System.Web;
using FluorineFx.AMF3;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FluorineFx
{
    public class RemotingGateway : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext Context)
        {
            JObject obj_Answer = new JObject();
            Context.Response.ContentType = "application/json";
            try
            {
                Type obj_Type = FindService(Context.Request["service"]);
                JArray arr_Args = string.IsNullOrEmpty(Context.Request["args"]) ? new JArray() : JArray.Parse(Context.Request["args"]);
                MethodInfo obj_Method = FindMethod(obj_Type, Context.Request["method"], arr_Args.Count);
                ParameterInfo[] arr_Parameters = obj_Method.GetParameters();
                object[] arr_Values = new object[arr_Parameters.Length];
                for (int i = 0; i < arr_Parameters.Length; i++)
                {
                    arr_Values[i] = arr_Args[i].Type == JTokenType.Null ? null : arr_Args[i].ToObject(arr_Parameters[i].ParameterType);
                }
                object obj_Result = obj_Method.Invoke(Activator.CreateInstance(obj_Type), arr_Values);
                if (obj_Result is ByteArray)
                {
                    obj_Result = ((ByteArray)obj_Result).ToArray();
                }
                obj_Answer["result"] = obj_Result == null ? JValue.CreateNull() : JToken.FromObject(obj_Result);
            }
            catch (Exception exc)
            {
                Exception obj_Inner = exc is TargetInvocationException && exc.InnerException != null ? exc.InnerException : exc;
                Context.Response.StatusCode = 500;
                obj_Answer["error"] = obj_Inner.Message;
            }
            Context.Response.Write(obj_Answer.ToString(Formatting.None));
        }

        /// <summary>The [RemotingService] class of that full name in a loaded assembly or in the bin folder.</summary>
        private static Type FindService(string ServiceName)
        {
            Type obj_Type = null;
            foreach (Assembly obj_Assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                obj_Type = obj_Type ?? obj_Assembly.GetType(ServiceName ?? "", false);
            }
            if (obj_Type == null && Directory.Exists(HttpRuntime.BinDirectory))
            {
                foreach (string str_File in Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll"))
                {
                    obj_Type = obj_Type ?? Assembly.Load(AssemblyName.GetAssemblyName(str_File)).GetType(ServiceName ?? "", false);
                }
            }
            if (obj_Type == null || !obj_Type.IsDefined(typeof(RemotingServiceAttribute), false))
            {
                throw new ArgumentException("No remoting service '" + ServiceName + "'.");
            }
            return obj_Type;
        }

        private static MethodInfo FindMethod(Type ServiceType, string MethodName, int ArgumentCount)
        {
            foreach (MethodInfo obj_Method in ServiceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (obj_Method.Name == MethodName && obj_Method.GetParameters().Length == ArgumentCount)
                {
                    return obj_Method;
                }
            }
            throw new ArgumentException("Service " + ServiceType.FullName + " has no public method '" + MethodName + "' taking " + ArgumentCount + " arguments.");
        }
    }
}
