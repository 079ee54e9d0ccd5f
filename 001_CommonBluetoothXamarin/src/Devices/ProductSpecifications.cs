/*
 * Describes each logger model by ID, model number, description and measuring ranges. A fixed list
 * can be searched by advertised device name or by product ID. Both lookups return the first
 * matching entry, and when nothing matches they return a shared default or null depending on
 * returnDefault. Property values are set once, in the constructor.
 */
using System.Collections.Generic;

namespace Common.Bluetooth.Xamarin.Devices
{
    public class ProductSpecification
    {
        public int ProductID { get; private set; }
        public string ModelNumber { get; private set; }
        public string ModelDescription { get; private set; }
        public float TemperatureMinimum { get; private set; }
        public float TemperatureMaximim { get; private set; }
        public bool IncludesHunidity { get; private set; }
        public float HumidityMinimum { get; private set; }
        public float HumidityMaximim { get; private set; }

        /// <summary>
        /// Models with humidity report two channels and the rest report one; for example, the
        /// CC6537 entry gives 2.
        /// </summary>
        public int NumberOfChannels
        {
            get
            {
                return IncludesHunidity ? 2 : 1;
            }
        }

        /// <summary>
        /// When the humidity arguments are left out, the humidity range is 0 to 0.
        /// </summary>
        public ProductSpecification(int productID, string modelNumber, string description, float tempMin, float tempMax, bool hasHumidity = false, float humidityMin = 0, float humidityMax = 0)
        {
            ProductID = productID;
            ModelNumber = modelNumber;
            ModelDescription = description;
            TemperatureMinimum = tempMin;
            TemperatureMaximim = tempMax;
            IncludesHunidity = hasHumidity;
            HumidityMinimum = humidityMin;
            HumidityMaximim = humidityMax;
        }
    }

    public static class TorbeRenProducts
    {
        /// <summary>
        /// The first match wins, so the order matters only if two entries share a model number or
        /// an ID; the four entries here are all distinct.
        /// </summary>
        public static List<ProductSpecification> ProductsSpecs = new List<ProductSpecification>
        {
            new ProductSpecification(1, "CC6535", "Data Logging Thermometer", -20, 70),
            new ProductSpecification(2, "CC6537", "Data Logging Hygrometer", -20, 70, true, 0, 100),
            new ProductSpecification(3, "CC6536", "Data Logging External Probe Thermometer", -50, 70),
            new ProductSpecification(4, "CC6539", "Data Logging External Probe Thermometer", -90, 100),
        };
        /// <summary>
        /// The default has ProductID 1, the same as CC6535, so its product ID cannot tell the two
        /// apart.
        /// </summary>
        public static ProductSpecification DefaultSpecification = new ProductSpecification(1, "Unknown", "Unknown TorbeRen device", -20, 70);

        // Device name comes in as CC6535-xxxxxx
        // device names only changed if the product is a sub product or enclosed differently
        // use only the model number when attempting to match to a product specification
        public static ProductSpecification SpecificationForDeviceName(string deviceName, bool returnDefault = false)
        {
            // Takes the first six characters, so "CC6535-xxxxxx" becomes "CC6535". A name shorter
            // than six characters makes Substring throw, and a null name throws before any
            // matching.
            var modelNumber = deviceName.Substring(0, 6);

            foreach (ProductSpecification productSpec in ProductsSpecs)
            {
                if (productSpec.ModelNumber == modelNumber)
                    return productSpec;
            }

            // When no model number matches, the result is the default if returnDefault is set, and
            // null otherwise.
            if (returnDefault)
                return DefaultSpecification;

            return null;
        }

        /// <summary>
        /// For example, ID 3 returns the CC6536 entry, while ID 5 returns null unless returnDefault
        /// is set.
        /// </summary>
        public static ProductSpecification SpecificationForProductID(int productID, bool returnDefault = false)
        {
            foreach (ProductSpecification productSpec in ProductsSpecs)
            {
                if (productSpec.ProductID == productID)
                    return productSpec;
            }

            if (returnDefault)
                return DefaultSpecification;

            return null;
        }
    }
}
