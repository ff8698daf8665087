/*
 * Request body whose log level is serialized by Newtonsoft.Json under the JSON key
 * "server_log_level".
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class SetLogLevelRequest
    {
        public SetLogLevelRequest(ServerLogLevel logLevel)
        {
            ServerLogLevel = logLevel;
        }

        [JsonProperty("server_log_level")]
        public ServerLogLevel ServerLogLevel { get; set; }
    }
}
