/*
 * Two JSON shapes for reporting validation failures: ModelErrors carries a message plus a list of
 * ModelError entries, each pairing a property name with its error strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PribeTo.LPFR.Api.Exceptions
{
    public class ModelError
    {
        [JsonProperty("property")] 
        public string Property { get; set; }

        [JsonProperty("errors")] 
        public string[] Errors { get; set; }
    }

    public class ModelErrors
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        
        [JsonProperty("modelState")] 
        public List<ModelError> ModelState { get; set; }
    }
}
