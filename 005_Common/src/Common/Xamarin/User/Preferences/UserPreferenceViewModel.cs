/*
 * Represents one user preference that pairs a data type with a unit of measure, and maps it to and
 * from the API client's UserPreferenceVm. Both extension methods return null for null input and
 * otherwise copy the six values field for field. On the view model, GetUomEnum and
 * GetPressureUomEnum turn UnitName back into a temperature or pressure enum. UpdateUom goes the
 * other way, writing UomId, UnitLabel and UnitName together from an enum value.
 */
using System;
using Common.DeviceCloud.APIClient;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;

namespace Common.Xamarin.User.Preferences
{
    public static class UserPreferenceMappingExtensions
    {
        /// <summary>
        /// Maps net models to view models, in case you already have the implicit or explicit cast in a different direction
        /// </summary>
        /// <param name="netModel"></param>
        /// <returns></returns>
        public static UserPreferenceViewModel ToViewModel(this UserPreferenceVm netModel)
        {
            if (netModel == null)
            {
                return null;
            }

            // A straight field copy. The only renaming is the net model's UoMId to UomId.
            return new UserPreferenceViewModel()
            {
                Id = netModel.Id,
                UserId = netModel.UserId,
                DataTypeName = netModel.DataTypeName,
                UnitName = netModel.UnitName,
                UnitLabel = netModel.UnitLabel,
                UomId = netModel.UoMId

            };
        }

        /// <summary>
        /// Mirror of ToViewModel: null in gives null out, and the same six values are copied back,
        /// so a round trip keeps them.
        /// </summary>
        public static UserPreferenceVm ToNetModel(this UserPreferenceViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            return new UserPreferenceVm()
            {
                Id = viewModel.Id,
                UserId = viewModel.UserId,
                DataTypeName = viewModel.DataTypeName,
                UnitName = viewModel.UnitName,
                UnitLabel = viewModel.UnitLabel,
                UoMId = viewModel.UomId
            };
        }
    }

    /// <summary>
    /// These are plain auto-properties rather than SetProperty-backed ones, so assigning them,
    /// including through UpdateUom, does not call into BaseViewModel.
    /// </summary>
    public class UserPreferenceViewModel : BaseViewModel
    {
        public long UserId { get; set; }

        public string DataTypeName { get; set; }

        public string UnitName { get; set; }

        public string UnitLabel { get; set; }

        public int UomId { get; set; }
        
        public long Id { get; set; }

        public UnitOfMeasure GetUomEnum()
        {
            // A blank or missing unit name falls back to Celsius.
            if (string.IsNullOrWhiteSpace(this.UnitName))
            {
                return UnitOfMeasure.Celsius;
            }

            // Only the exact, case-sensitive "Celsius" yields Celsius. Any other non-blank name
            // yields Fahrenheit, so "celsius", or even a pressure name such as "Millibars", reads
            // as Fahrenheit.
            switch (this.UnitName)
            {
                case "Celsius":
                    return UnitOfMeasure.Celsius;
                default:
                    return UnitOfMeasure.Fahrenheit;
            }
        }

        public PressureUnitOfMeasure GetPressureUomEnum()
        {
            if (string.IsNullOrWhiteSpace(this.UnitName))
            {
                return PressureUnitOfMeasure.Millibars;
            }

            // Each test is an exact match against the names UpdateUom writes. Blank and unmatched
            // names both end as Millibars; for example, "inches mercury" in lower case gives
            // Millibars.
            if (this.UnitName == "Inches Mercury")
            {
                return PressureUnitOfMeasure.InchesMercury;
            }

            if (this.UnitName == "Millibars")
            {
                return PressureUnitOfMeasure.Millibars;
            }

            if (this.UnitName == "Millimeters Mercury")
            {
                return PressureUnitOfMeasure.MillimetersMercury;

            }

            return PressureUnitOfMeasure.Millibars;
        }

        /// <summary>
        /// Accepts object so that one call handles both enum types. Any other argument, null
        /// included, changes nothing. Each known value writes a fixed triple: for example,
        /// Fahrenheit sets UomId 7, UnitLabel "F" and UnitName "Fahrenheit", which GetUomEnum then
        /// reads back as Fahrenheit.
        /// </summary>
        public void UpdateUom(Object uom)
        {
            if (uom is UnitOfMeasure)
            {
                var temperatureUom = (UnitOfMeasure)uom;
                if (temperatureUom == UnitOfMeasure.Celsius)
                {
                    this.UomId = 6;
                    this.UnitLabel = "C";
                    this.UnitName = "Celsius";
                }

                if (temperatureUom == UnitOfMeasure.Fahrenheit)
                {
                    this.UomId = 7;
                    this.UnitLabel = "F";
                    this.UnitName = "Fahrenheit";
                }
            }
            else if (uom is PressureUnitOfMeasure)
            {
                // An enum value outside the three handled here matches no branch and leaves all
                // three properties as they were.
                var pressureUom = (PressureUnitOfMeasure) uom;

                if (pressureUom == PressureUnitOfMeasure.Millibars)
                {
                    this.UomId = 11;
                    this.UnitLabel = "mb";
                    this.UnitName = "Millibars";
                }

                if (pressureUom == PressureUnitOfMeasure.InchesMercury)
                {
                    this.UomId = 12;
                    this.UnitLabel = "inHg";
                    this.UnitName = "Inches Mercury";
                }

                if (pressureUom == PressureUnitOfMeasure.MillimetersMercury)
                {
                    this.UomId = 13;
                    this.UnitLabel = "mmHg";
                    this.UnitName = "Millimeters Mercury";
                }
            }
        }

    }


}
