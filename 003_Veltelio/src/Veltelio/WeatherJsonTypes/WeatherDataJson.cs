/*
 * These Newtonsoft.Json types model a weather forecast document. The root holds metadata, with an
 * update time and one unit string per measured quantity, and a list of time entries. Each entry
 * pairs a timestamp with an instant reading and with forecast blocks over the next 1, 6 and 12
 * hours. Only the JSON keys named in the attributes are mapped, and deserialization fills the
 * whole tree at once.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Veltelio.WeatherJsonTypes
{
    public class WeatherDataJson
    {

        /// <summary>
        /// Only the "properties" key is mapped here. Newtonsoft's default settings skip other
        /// top-level keys rather than fail on them.
        /// </summary>
        [JsonProperty(PropertyName = "properties")]
        public YRProperties Properties { get; set; }

    }

    public class YRProperties
    {
        [JsonProperty(PropertyName = "meta")]
        public YRMeta Meta { get; set; }
        [JsonProperty(PropertyName = "timeseries")]
        public List<YRTimeSeries> TimeSeries { get; set; }
    }

    public class YRMeta
    {
        [JsonProperty(PropertyName = "updated_at")]
        public DateTime UpdatedAt { get; set; }
        [JsonProperty(PropertyName = "units")]
        public YRUnits Units { get; set; }
    }

    /// <summary>
    /// Each unit string shares its name with a numeric field in YRInstantDetails or
    /// YRNextHoursDetails. For example, Units.AirTemperature gives the unit for
    /// Instant.Details.AirTemperature.
    /// </summary>
    public class YRUnits
    {
        [JsonProperty(PropertyName = "air_pressure_at_sea_level")]
        public string AirPressureAtSeaLevel { get; set; }
        [JsonProperty(PropertyName = "air_temperature")]
        public string AirTemperature { get; set; }
        [JsonProperty(PropertyName = "precipitation_amount")]
        public string PrecipitationAmount { get; set; }
        [JsonProperty(PropertyName = "wind_from_direction")]
        public string WindFromDirection { get; set; }
        [JsonProperty(PropertyName = "wind_speed")]
        public string WindSpeed { get; set; }

    }

    /// <summary>
    /// Time is the moment that Instant describes. The next-hours blocks cover periods that begin at
    /// this time.
    /// </summary>
    public class YRTimeSeries
    {
        [JsonProperty(PropertyName = "time")]
        public DateTime Time { get; set; }
        [JsonProperty(PropertyName = "data")]
        public YRData Data { get; set; }

    }

    public class YRData
    {
        [JsonProperty(PropertyName = "instant")]
        public YRInstant Instant { get; set; }
        /// <summary>
        /// The three periods share one type. A period absent from an entry's JSON stays null, so
        /// callers must check it before use.
        /// </summary>
        [JsonProperty(PropertyName = "next_12_hours")]
        public YRNextHours Next12Hours { get; set; }
        [JsonProperty(PropertyName = "next_1_hours")]
        public YRNextHours Next1Hours { get; set; }
        [JsonProperty(PropertyName = "next_6_hours")]
        public YRNextHours Next6Hours { get; set; }
    }

    public class YRInstant
    {
        [JsonProperty(PropertyName = "details")]
        public YRInstantDetails Details { get; set; }
    }

    public class YRNextHours
    {
        [JsonProperty(PropertyName = "summary")]
        public YRNextHoursSummary Summary { get; set; }
        [JsonProperty(PropertyName = "details")]
        public YRNextHoursDetails Details { get; set; }
    }

    /// <summary>
    /// Nullable doubles let a missing reading deserialize as null rather than as 0, so a true zero
    /// stays distinct from absent data.
    /// </summary>
    public class YRInstantDetails
    {
        [JsonProperty(PropertyName = "air_pressure_at_sea_level")]
        public double? AirPressureAtSeaLevel { get; set; }
        [JsonProperty(PropertyName = "air_temperature")]
        public double? AirTemperature { get; set; }
        [JsonProperty(PropertyName = "wind_from_direction")]
        public double? WindFromDirection { get; set; }
        [JsonProperty(PropertyName = "wind_speed")]
        public double? WindSpeed { get; set; }
    }
    
    public class YRNextHoursSummary
    {
        /// <summary>
        /// The symbol code is kept as the raw string from the JSON, without any mapping.
        /// </summary>
        [JsonProperty(PropertyName = "symbol_code")]
        public string SymbolCode { get; set; }
    }

    /// <summary>
    /// Each minimum, maximum and amount is nullable on its own, so a block may carry only some of
    /// them.
    /// </summary>
    public class YRNextHoursDetails
    {
        [JsonProperty(PropertyName = "precipitation_amount")]
        public double? PrecipitationAmount { get; set; }
        [JsonProperty(PropertyName = "precipitation_amount_max")]
        public double? PrecipitationAmountMax { get; set; }
        [JsonProperty(PropertyName = "precipitation_amount_min")]
        public double? PrecipitationAmountMin { get; set; }
        [JsonProperty(PropertyName = "air_temperature_max")]
        public double? AirTemperatureMax { get; set; }
        [JsonProperty(PropertyName = "air_temperature_min")]
        public double? AirTemperatureMin { get; set; }
    }
}
