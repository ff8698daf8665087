/*
 * Response body reading the log level from "server_log_level".
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class SetLogLevelResponse
    {
        [JsonProperty("server_log_level")]
        public ServerLogLevel ServerLogLevel { get; set; }
    }
}
