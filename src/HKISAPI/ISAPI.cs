/*
 * Sends JSON or multipart requests to a face terminal's ISAPI endpoints and parses each reply as a
 * JObject. Call looks up the terminal by (yhid, mid), sends synchronously on one shared
 * HttpClient, and returns the parsed body whatever the HTTP status. The public methods build the
 * body and path and pick one field from the reply. A face goes into a library whose FDID came from
 * FDLibAdd, and faceModel then asks about that FDID and FPID.
 */
using System.Net.Http.Headers;
using CoreDLL;
using CoreModels;
using Newtonsoft.Json.Linq;

namespace HKISAPI
{
    /// <summary>
    /// Hikvision face terminals (ISAPI, JSON): face libraries and faces. The terminal is found in
    /// dm_mindinfo by (yhid, mid); its address is mip.
    /// </summary>
    public static class ISAPI
    {
        private static readonly HttpClient Client = new HttpClient();

        private static JObject Call(string yhid, string mid, HttpMethod method, string path, HttpContent content)
        {
            // An unknown (yhid, mid) throws here, before any request is built.
            dm_mindinfo mind = bDmmindinfo.GetModel(yhid, mid) ?? throw new Exception("无效的AI设备信息");
            string address = mind.mip.Contains("://") ? mind.mip : "http://" + mind.mip;
            using var request = new HttpRequestMessage(method, address.TrimEnd('/') + path) { Content = content };
            using HttpResponseMessage response = Client.Send(request);
            using var reader = new StreamReader(response.Content.ReadAsStream());
            // The body is parsed whatever the status code, so an empty or non-JSON reply throws
            // from JObject.Parse.
            return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>Creates a face library; the answer holds its FDID.</summary>
        public static JObject FDLibAdd(string yhid, string mid, string name, int thresholdValue, string customInfo, string customFaceLibID, int libArmingType, int libAttribute)
        {
            JObject body = new JObject
            {
                { "faceLibType", "blackFD" },
                { "name", name },
                { "thresholdValue", thresholdValue },
                { "customInfo", customInfo },
                { "customFaceLibID", customFaceLibID },
                { "libArmingType", libArmingType },
                { "libAttribute", libAttribute }
            };
            return Call(yhid, mid, HttpMethod.Post, "/ISAPI/Intelligent/FDLib?format=json", new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/json"));
        }

        public static bool FDLibDelete(string yhid, string mid, string fdid)
        {
            // Success is read from statusCode 1 in the reply, not from the HTTP status. A reply
            // without that field answers false.
            return Call(yhid, mid, HttpMethod.Delete, "/ISAPI/Intelligent/FDLib?format=json&FDID=" + Uri.EscapeDataString(fdid), null)["statusCode"]?.ToString() == "1";
        }

        /// <summary>Adds the picture at fileurl (below the working directory) to the library as the student's face; answers the face's id.</summary>
        public static string xsFaceAdd(string yhid, string mid, string fdid, string fileurl, string xsid)
        {
            // xsid is sent as FPID. The method answers the FPID read back from the reply, or null
            // when the reply lacks it.
            JObject record = new JObject { { "faceLibType", "blackFD" }, { "FDID", fdid }, { "FPID", xsid } };
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(record.ToString()), "FaceDataRecord");
            // fileurl is relative to the working directory, the form that
            // ImageHelper.Base64toHttpUrl and ywAction.FileUploadSave answer. The whole picture is
            // read into memory.
            var picture = new ByteArrayContent(File.ReadAllBytes(Path.Combine(Directory.GetCurrentDirectory(), fileurl)));
            // The part is labelled JPEG whatever the file holds.
            picture.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            content.Add(picture, "img", Path.GetFileName(fileurl));
            return Call(yhid, mid, HttpMethod.Post, "/ISAPI/Intelligent/FDLib/FaceDataRecord?format=json", content)["FPID"]?.ToString();
        }

        /// <summary>Whether the terminal has modelled the face.</summary>
        public static bool faceModel(string yhid, string mid, string fdid, string pid)
        {
            JObject body = new JObject { { "FDID", fdid }, { "FPID", pid } };
            JObject answer = Call(yhid, mid, HttpMethod.Put, "/ISAPI/Intelligent/FDLib/FDModeling?format=json", new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/json"));
            // Any reply without modelStatus "success", including one lacking the field, answers
            // false.
            return answer["modelStatus"]?.ToString() == "success";
        }
    }
}
