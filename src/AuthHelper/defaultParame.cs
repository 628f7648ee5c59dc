using Microsoft.AspNetCore.Http;
using OtherHelper;

namespace AuthHelper
{
    /// <summary>A request's parameters and the answer built from them (see Tools.HttpBackObj).</summary>
    public class defaultParame
    {
        public int code { get; set; } = StatusCode._error;
        public string msg { get; set; } = string.Empty;
        public object result { get; set; }
        /// <summary>The raw request body.</summary>
        public string bodyinfo { get; set; }
        public loginAuthor author { get; set; }
        public HttpRequest _hr { get; set; }
    }

    /// <summary>Who signed in: the sign-in program stores it under the token.</summary>
    public class loginAuthor
    {
        public string yhid { get; set; }
        public string userid { get; set; }
        public string dwid { get; set; }
    }

    /// <summary>The signed-in operator, with its person and enterprise.</summary>
    public class loginCzy
    {
        public string yhid { get; set; }
        public string czyid { get; set; }
        public string ryid { get; set; }
        public string userid { get; set; }
        public string xm { get; set; }
        public string dwid { get; set; }
        public string dwmc { get; set; }
        public byte dwjb { get; set; }
        public string dqid { get; set; }
        public string bmid { get; set; }
        public byte czyjb { get; set; }
        /// <summary>Holds the super-administrator role.</summary>
        public bool cjgly { get; set; }
    }
}
