/*
 * Holds one weather forecast for a location and a From–To span, with its values and the unit
 * strings that label them.
 */
using System;

namespace Veltelio
{
    public class WeatherForecast
    {
        public string Location { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public string Text { get; set; }
        public double TemperatureInCelsius { get; set; }


        public double Precipitation { get; set; }

        /// <summary>
        /// The unit strings default to mm, hPa and m/s. They only label the numbers, so changing a
        /// unit never converts Precipitation, Pressure or WindSpeed.
        /// </summary>
        public string PrecipitationUnit { get; set; } = "mm";

        public double PrecipitationMin { get; set; }
        public double PrecipitationMax { get; set; }

        public double Pressure { get; set; }

        public string PressureUnit { get; set; } = "hPa";

        public double WindSpeed { get; set; }

        public string WindSpeedUnit { get; set; } = "m/s";

        public double WindDirection { get; set; }

        /// <summary>
        /// Sunrise and Sunset stay null when no value was set.
        /// </summary>
        public DateTime? Sunrise { get; set; }

        public DateTime? Sunset { get; set; }

        public WeatherForecastSymbol Symbol { get; set; }

        public string SymbolCode { get; set; }

        public string SymbolUrl { get; set; }

        public string NightSymbolUrl { get; set; }

        public DateTime NextForecastTime { get; set; }
        public DateTime UpdatedAt { get; set; }

        public string Credit { get; set; }
        
        public int Period { get; set; }
    }
}
