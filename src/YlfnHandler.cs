/*
 * Serves each request by calling the public instance method of YlfnBusiness that the action field
 * names, and writes the string it returns as the response. Run does the work from the request
 * alone, so it can be called without an HttpContext.
 */
using AppYlfn;
using db;
using System.Reflection;
using System.Web;

namespace AppOpenIFS
{
    /// <summary>
    /// The HTTP handler: Ylfn.ashx?action=Name&amp;czyid=..&amp;.. runs YlfnBusiness.Name and writes the JSON it returns.
    /// An sj_ylfn_jbzl argument is filled from the request's fields of the same names.
    /// </summary>
    public class YlfnHandler : IHttpHandler
    {
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.Write(Run(context.Request));
        }

        public static string Run(HttpRequest request)
        {
            YlfnBusiness business = new YlfnBusiness(request, null);
            // The name must match exactly, case included. A missing action becomes an empty name,
            // which finds no method and takes the 400 path.
            MethodInfo m = typeof(YlfnBusiness).GetMethod(request["action"] ?? "", BindingFlags.Public | BindingFlags.Instance);
            if (m == null || m.ReturnType != typeof(string))
            {
                return JGeneral.JString.CallBackCode(JGeneral.StatusCode._400, "未知的操作: " + request["action"], "data", "");
            }
            object[] args = new object[m.GetParameters().Length];
            if (args.Length == 1)
            {
                sj_ylfn_jbzl jbzl = new sj_ylfn_jbzl();
                foreach (PropertyInfo p in typeof(sj_ylfn_jbzl).GetProperties())
                {
                    // Absent fields are skipped and keep the new object's defaults, and so are
                    // empty ones for non-string properties.
                    dbll.bSjylfnjbzl.Set(jbzl, p, request[p.Name]);
                }
                args[0] = jbzl;
            }
            return (string)m.Invoke(business, args);
        }
    }
}

namespace dbsql { }
