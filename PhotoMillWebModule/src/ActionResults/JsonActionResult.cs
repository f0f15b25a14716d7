/*
 * Writes Data and AdditionalInfo as one indented JSON object with status 200 and lets any origin
 * read it. DoOutput wraps both values in a data container. When no additional info was given, the
 * container substitutes RemoteOperationResult.Success, so clients always receive an AdditionalInfo
 * member.
 */
using System.Web;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Priveria.PhotoMill.Communication;
using System.IO;
using System.Text;

namespace Priveria.PhotoMill.WebModule.ActionResults
{
    public sealed class JsonActionResult : ActionResult
    {
        public JsonActionResult(object data, RemoteOperationResult additionalInfo = null) :
            base(200)
        {
            this.Data = data;
            this.AdditionalInfo = additionalInfo;
        }

        public object Data { get; set; }

        public RemoteOperationResult AdditionalInfo { get; set; }

        protected override void DoOutput(HttpApplication application, HttpContext context, ref bool isHandled)
        {
            context.Response.AddHeader("Access-Control-Allow-Origin","*");
            context.Response.ContentType = "application/json";
            JsonSerializer serializer =  new JsonSerializer()
            {
                Formatting =  Newtonsoft.Json.Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Auto 
            };
            JsonActionResultDataContainer dataContainer = new JsonActionResultDataContainer(this.Data, this.AdditionalInfo);
            StringBuilder sb = new StringBuilder();
            // The whole JSON text is built in memory and written to the response in a single call.
            using (StringWriter stringWriter = new StringWriter(sb))
            {
                using (JsonWriter writer = new JsonTextWriter(stringWriter))
                {
                    serializer.Serialize(writer, dataContainer);
                }
            }
            context.Response.Write(sb.ToString());
        }

        [DataContract]
        public sealed class JsonActionResultDataContainer
        {
            /// <summary>
            /// This parameterless constructor is marked for the JSON library to use when it reads a
            /// container back.
            /// </summary>
            [Newtonsoft.Json.JsonConstructor]
            public JsonActionResultDataContainer()
            {
            }

            public JsonActionResultDataContainer(object data, RemoteOperationResult additionalInfo)
            {
                this.Data = data;
                // A null argument becomes Success, so the JSON shape stays the same whether or not
                // the caller gave a result.
                this.AdditionalInfo = additionalInfo ?? RemoteOperationResult.Success;
            }

            [DataMember]
            public object Data { get; set; }

            [DataMember]
            public RemoteOperationResult AdditionalInfo { get; set; }
        }
    }
}
