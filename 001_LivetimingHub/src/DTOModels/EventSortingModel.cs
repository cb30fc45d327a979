/*
 * Carries one event's scheduling and sort fields and renders itself as camelCase JSON through
 * ToString.
 */
using System;
using System.Text.Json;

namespace LivetimingHub.DTOModels
{
    public class EventSortingModel
    {
        public int EventNumber { get; set; }

        public string EventDescription { get; set; } = string.Empty;

        public int SessionNumber { get; set; }

        public int DayNumber { get; set; }

        public DateTime EventDate { get; set; }

        public int SortValue { get; set; }

        public int NumberOfHeats { get; set; }



        /// <summary>
        /// Serializes every public property, e.g. EventNumber as eventNumber, with EventDate in
        /// System.Text.Json's default ISO 8601 form.
        /// </summary>
        public override string ToString()
        {
            var serializerOption = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            return JsonSerializer.Serialize(this, serializerOption);
        }
    }
}
