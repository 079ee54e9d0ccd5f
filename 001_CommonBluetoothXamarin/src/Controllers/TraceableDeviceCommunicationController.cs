/*
 * Wraps one connected BLE data logger. It decodes the device-information and configuration
 * characteristics into display properties, and it encodes edited settings back into a clock frame
 * and a 16-byte configuration frame. It also turns notification packets from the reading
 * characteristic into a trip of readings and alarm events. GetController builds an instance and
 * does the first two reads; SuscribeToBluetoothNotifications must then run, because the later
 * Bluetooth requests return silently until it has. A download goes PrepareTrip,
 * StartTripDataDownload, the per-packet handlers, and then a finalization packet that copies the
 * workspace lists into Trip. Failures are never thrown to callers; they raise CommunicationError
 * and set HasTripUploadErrors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Common.Bluetooth.Xamarin.Devices;
using Common.Bluetooth.Xamarin.Enums;
using Common.Bluetooth.Xamarin.Factories;
using Common.Bluetooth.Xamarin.Models;
using Common.Bluetooth.Xamarin.Services;
using Common.Bluetooth.Xamarin.Utils;
using Common.Bluetooth.Xamarin.ViewModels;
using Common.Xamarin.Device.Alarm;
using Common.Xamarin.Device.Model;
using Common.Xamarin.Services;
using Common.Xamarin.Trip;
using Common.Xamarin.Trip.Setting;
using Common.Xamarin.User;
using Common.Xamarin.User.Preferences;
using DeviceCloud.Domain;
using Xamarin.Forms;

namespace Common.Bluetooth.Xamarin.Controllers
{
	/// <summary>
	/// An instance holds mutable state for one peripheral and one download at a time. The byte
	/// buffers, status bits and trip workspace are shared between the public calls and the
	/// notification callbacks registered through CommunicationService.
	/// </summary>
	public class TraceableDeviceCommunicationController
	{
		/// <summary>
		/// The information read is awaited before the configuration read, and each catches its own
		/// failure, so the returned controller may hold null buffers, and the decoding properties
		/// then give their fallbacks. Errors here reach no CommunicationError handler, since none
		/// can be attached before the instance is returned, but they still set HasTripUploadErrors.
		/// </summary>
		public static async Task<TraceableDeviceCommunicationController> GetController(BlePeripheralViewModel currentPeripheral, BluetoothService service, IDataService dataService = null)
		{
			var controller = new TraceableDeviceCommunicationController(currentPeripheral, service, dataService);
			await controller.ReadDeviceInformation();
			await controller.ReadDefaultDeviceConfiguration();

			return controller;
		}

		/// <summary>
		/// Leaves every reference null: buffer-decoding properties return their fallbacks, while
		/// members that touch the peripheral, services or characteristics throw or report errors.
		/// </summary>
		public TraceableDeviceCommunicationController()
		{
		}

		/// <summary>
		/// Resolves the specification from the device name and then locates services and
		/// characteristics, with no Bluetooth reads, so the byte buffers stay null until the two
		/// read methods run; a null peripheral throws here, outside any catch.
		/// </summary>
		public TraceableDeviceCommunicationController(BlePeripheralViewModel currentPeripheral, BluetoothService service, IDataService dataService = null)
		{
			CurrentPeripheral = currentPeripheral;
			CommunicationService = service;
			DeviceDataService = dataService;
			Specification = TorbeRenProducts.SpecificationForDeviceName(currentPeripheral.DeviceName, true);
			ReloadCharacteristics();
		}

		/// <summary>
		/// Runs on the finalizer thread at an unpredictable time after the instance becomes
		/// unreachable, so it cannot be relied on to end notifications promptly.
		/// </summary>
		~TraceableDeviceCommunicationController()
		{
			// unsuscribe from bluetooth manager notifications
			UnsuscribeFromBluetoothNotifications();
		}

		public BlePeripheralViewModel CurrentPeripheral { get; private set; }

		public ProductSpecification Specification { get; private set; }

		public BluetoothService CommunicationService { get; private set; }

		public IDataService DeviceDataService { get; set; }

		public string Model => CurrentPeripheral != null ? CurrentPeripheral.Name : "Unknown";

		/// <summary>
		/// Looks up the cloud model ID by the specification's model number; with no data service or
		/// no matching model the result is 0, and PrepareTrip stores that on the trip.
		/// </summary>
		public long ModelID => DeviceDataService == null ? 0 : DeviceDataService.DeviceModels.Where(m => m.Model == Specification.ModelNumber).Select(m => m.Id).FirstOrDefault();

		#region Characteristics and misc Properties

		public BleGattServiceViewModel ConfigServices { get; private set; }

		public BleGattServiceViewModel InfoServices { get; private set; }

		public BleGattCharacteristicViewModel ConfigInfoCharacteristic { get; set; }

		public BleGattCharacteristicViewModel ReadingCharacteristic { get; private set; }

		public BleGattCharacteristicViewModel DeviceInfoCharacteristic { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this is Fahrenheit.
		/// </summary>
		/// <value><c>true</c> if is fahrenheit; otherwise, <c>false</c>.</value>
		public bool isFahrenheit => ConfigInfoCharacteristic != null && ConfigInfoCharacteristic.UnitPreferenceValue == UnitOfMeasure.Fahrenheit;

		#endregion Characteristics and misc Properties

		/// <summary>
		/// Positions inside the device-information value: humidity at 0-1, temperature at 2-3,
		/// battery at 4, serial number at 5-8 and product ID at 9, so a shorter or failed read
		/// makes the decoders return their fallbacks.
		/// </summary>
		private static int byteOffsetHumidityA = 0;

		private static int byteOffsetHumidityB = 1;

		private static int byteOffsetTempA = 2;

		private static int byteOffsetTempB = 3;

		private static int byteOffsetBattery = 4;

		/// <summary>
		/// Each command byte is the first byte from GetBytes, which on a little-endian platform is
		/// the literal itself, e.g. 128 gives 0x80. As bits 128 is 10000000 and 64 is 01000000, so
		/// their top two bits equal packetTypeCommand and packetTypeDateTime.
		/// </summary>
		public static byte StatusByte => BitConverter.GetBytes(128)[0];

		public static byte SetDateTimeByte => BitConverter.GetBytes(64)[0];

		public static byte MSBByte => BitConverter.GetBytes(49)[0];

		/// <summary>
		/// These codes fill the third slot of the four-byte command frame {StatusByte, MSBByte,
		/// code, SecurityByte}: 11 is sent by ReadCurrentDeviceConfiguration, 10 by
		/// StartTripDataDownload and 12 by StopTripDataDownload.
		/// </summary>
		public static byte StartUploadLSBByte => BitConverter.GetBytes(11)[0];

		public static byte StartDownloadLSBByte => BitConverter.GetBytes(10)[0];

		public static byte StopDownloadLSBByte => BitConverter.GetBytes(12)[0];

		public static byte SecurityByte => BitConverter.GetBytes(204)[0];

		/// <summary>
		/// Listed in the order SerialNumber hands them to BitConverter, least significant first, so
		/// byte 5 of the information value is the most significant byte of the serial number.
		/// </summary>
		private static int byteOffsetSerialNumA = 8;

		private static int byteOffsetSerialNumB = 7;

		private static int byteOffsetSerialNumC = 6;

		private static int byteOffsetSerialNumD = 5;

		private static int byteOffsetProductID = 9;

		/// <summary>
		/// Battery Status, Probe Sub ID, Start Mode, Memory Mode, Alarm State, etc
		/// </summary>
		private static int configByteOffsetStatusBits = 0;

		/// <summary>
		/// Layout of the 16-byte configuration value shared by the decoders and
		/// SaveDeviceConfiguration: status at 0, delay days at 1-2, delay hours and minutes at 3-4,
		/// interval hours and minutes at 5-6, four 16-bit alarm limits at 7-14, security byte at
		/// 15. In every 16-bit pair the lower offset holds the high-order byte, both when reading
		/// and when writing.
		/// </summary>
		private static int configByteOffsetDelayedTimeDayLow = 1;

		private static int configByteOffsetDelayedTimeDayHigh = 2;

		private static int configByteOffsetDelayedTimeHrs = 3;

		private static int configByteOffsetDelayedTimeMin = 4;

		private static int configByteOffsetIntervalHrs = 5;

		private static int configByteOffsetIntervalMin = 6;

		private static int configByteOffsetChan1MinLow = 7;

		private static int configByteOffsetChan1MinHigh = 8;

		private static int configByteOffsetChan1MaxLow = 9;

		private static int configByteOffsetChan1MaxHigh = 10;

		private static int configByteOffsetChan2MinLow = 11;

		private static int configByteOffsetChan2MinHigh = 12;

		private static int configByteOffsetChan2MaxLow = 13;

		private static int configByteOffsetChan2MaxHigh = 14;

		private static int configByteOffsetSecurityByte = 15;

		/// <summary>
		/// Indexes into StatusBits, which is written most significant bit first, so index 0 is bit
		/// 7 and the start-mode pair at 6-7 is bits 1 and 0; AssembleStatusByte builds its string
		/// in this same order.
		/// </summary>
		private static int statusBitStartMode = 6;

		private static int statusBitMemoryMode = 5;

		private static int statusBitUnitPreference = 4;

		private static int statusBitAlarmEnabled = 3;

		private static int statusBitStopMode = 2;

		/// <summary>
		/// Indexes 1 and 0 are the two positions AssembleStatusByte fills with
		/// packetTypeConfiguration when writing.
		/// </summary>
		private static int statusBitNewDataFlag = 1;

		private static int statusBitPacketFlag = 0;

		/// <summary>
		/// Offsets in a trip packet whose byte 0 is the type read by UpdateTripDataAndEvents. A
		/// reading takes four bytes, channel one at +1/+2 and channel two at +3/+4; a timestamped
		/// packet adds year at 5-6 and month, day, hour and minute at 7-10, which is why it needs
		/// 11 bytes.
		/// </summary>
		private static int tripDataChannelBytes = 4;

		private static int tripDataOffsetChan1ReadingLSB = 1;

		private static int tripDataOffsetChan1ReadingMSB = 2;

		private static int tripDataOffsetChan2ReadingLSB = 3;

		private static int tripDataOffsetChan2ReadingMSB = 4;

		private static int tripDataOffsetYearLSB = 5;

		private static int tripDataOffsetYearMSB = 6;

		private static int tripDataOffsetMonth = 7;

		private static int tripDataOffsetDay = 8;

		private static int tripDataOffsetHour = 9;

		private static int tripDataOffsetMinutes = 10;

		/// <summary>
		/// Alarm packets put channel, state and a two-byte value at 1-4 and reuse the
		/// year-to-minute offsets 5-10 of timestamped packets.
		/// </summary>
		private static int tripDataOffsetAlarmChannels = 1;

		private static int tripDataOffsetAlarmState = 2;

		private static int tripDataOffsetAlarmDataLSB = 3;

		private static int tripDataOffsetAlarmDataMSB = 4;

		/// <summary>
		/// Runtime packets are read as bytes 0 to 18; tripDataOffsetRuntimeDays is not a packet
		/// offset but the start index into the two-byte array rebuilt from offsets 1 and 2.
		/// </summary>
		private static int tripDataOffsetRuntimeDays = 0;

		private static int tripDataOffsetRuntimeDaysLSB = 1;

		private static int tripDataOffsetRuntimeDaysMSB = 2;

		private static int tripDataOffsetRuntimeHours = 3;

		private static int tripDataOffsetRuntimeMinutes = 4;

		private static int tripDataOffsetRuntimeChan1Days = 5;

		private static int tripDataOffsetRuntimeChan1Hours = 7;

		private static int tripDataOffsetRuntimeChan1Minutes = 8;

		private static int tripDataOffsetRuntimeChan2Days = 9;

		private static int tripDataOffsetRuntimeChan2Hours = 11;

		private static int tripDataOffsetRuntimeChan2Minutes = 12;

		private static int tripDataOffsetRuntimeDataPacketsA = 13;

		private static int tripDataOffsetRuntimeDataPacketsB = 14;

		private static int tripDataOffsetRuntimeDataPacketsC = 15;

		private static int tripDataOffsetRuntimeDataPacketsD = 16;

		private static int tripDataOffsetRuntimeAlarmWrap = 17;

		private static int tripDataOffsetRuntimeAlarmEvents = 18;

		private byte[] InfoBytes; // this is the device info reading characteristic value

		/// <summary>
		/// ConfigBytes is replaced by ReadDefaultDeviceConfiguration and again by each
		/// UpdateConfiguration notification; every configuration getter reads it on each access.
		/// </summary>
		private byte[] ConfigBytes; // this is the device configuration of startup, memory, and unit of measure

		/// <summary>
		/// Defaulting to eight zeros makes the mode getters report immediate start, wrap when full,
		/// Fahrenheit, never stop and alarms off before any configuration arrives.
		/// </summary>
		private string StatusBits = "00000000"; // this is the bitmask of status bits inside of the define configuration bytes

		#region Device Info Properties

		/// <summary>
		/// Looks up the product by the ID byte at offset 9. A null buffer, a short value or a
		/// failing lookup gives 0, and any value other than 2 sends PrepareTrip and
		/// ReadDataPointsForChannels down their single-channel path.
		/// </summary>
		public int Channels
		{
			get
			{
				try
				{
					return TorbeRenProducts.SpecificationForProductID(InfoBytes[byteOffsetProductID], true).NumberOfChannels;
				}
				catch (Exception e)
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Byte 4 is shown as it is, e.g. 87 becomes "87%"; any failure, including a null buffer,
		/// gives "n/a".
		/// </summary>
		public string BatteryLevel
		{
			get
			{
				try
				{
					return InfoBytes[byteOffsetBattery] + "%";
				}
				catch (Exception e)
				{
					return "n/a";
				}
			}
		}

		public string Humidity
		{
			get
			{
				try
				{
					const int divisor = 10;
					var humMSB = InfoBytes[byteOffsetHumidityB];
					var humLSB = InfoBytes[byteOffsetHumidityA];
					// Joins two-digit hex strings with byte 0 first, making byte 0 the high-order
					// byte: 0x02 and 0x1D give "021D", 541, shown as "54.1%". The result is
					// unsigned, 0 to 6553.5.
					var humidity = Convert.ToInt32(Convert.ToString(humLSB, 16).PadLeft(2, '0') + Convert.ToString(humMSB, 16).PadLeft(2, '0'), 16) / (float)divisor;
					return humidity + "%";
				}
				catch (Exception e)
				{
					return "n/a";
				}
			}
		}

		public string Temperature
		{
			get
			{
				try
				{
					const int divisor = 10;
					var tempLSB = InfoBytes[byteOffsetTempA];
					var tempMSB = InfoBytes[byteOffsetTempB];
					// Same hex joining with byte 2 high and byte 3 low, read as signed tenths of a
					// degree Celsius: 0x00 and 0xFA give 250, i.e. 25°C; 0xFF and 0xCE give -5°C.
					var temperature = Convert.ToInt16(Convert.ToString(tempLSB, 16).PadLeft(2, '0') + Convert.ToString(tempMSB, 16).PadLeft(2, '0'), 16) / (float)divisor;
					// The unit follows the characteristic's UnitPreferenceValue, which
					// UpdateConfiguration or AssembleStatusByte sets, not the StatusBits string
					// directly.
					return isFahrenheit ? UnitConverters.BLEConvertToFahrenheitWithResolution(temperature) + "°F" : $"{temperature}°C";
				}
				catch (Exception e)
				{
					return "n/a";
				}
			}
		}

		public string SerialNumber
		{
			get
			{
				try
				{
					// With bytes 5-8 equal to 0x00, 0x01, 0x02, 0x03 the array is {0x03, 0x02,
					// 0x01, 0x00}, which ToInt32 on a little-endian platform reads as 0x00010203 =
					// 66051; ToInt32 is signed, so byte 5 of 0x80 or more gives a negative number.
					var unsignedIntBytes = new List<byte> { InfoBytes[byteOffsetSerialNumA], InfoBytes[byteOffsetSerialNumB], InfoBytes[byteOffsetSerialNumC], InfoBytes[byteOffsetSerialNumD] }.ToArray();
					return BitConverter.ToInt32(unsignedIntBytes, 0).ToString();
				}
				catch (Exception e)
				{
					return "n/a";
				}
			}
		}

		#endregion Device Info Properties

		#region Configuration Properties

		public StartMode DeviceStartMode
		{
			get
			{
				try
				{
					// Parsing the two-character slice as a decimal number drops a leading zero, so
					// "00" becomes "0" and "01" becomes "1", while "10" and "11" stay as they are.
					var startMode = Convert.ToInt32(StatusBits.Substring(statusBitStartMode, 2)).ToString();
					switch (startMode)
					{
						case "0":
							return StartMode.ImmediateStart;
						case "1":
							return StartMode.PushButtonStart;
						case "10":
							return StartMode.DelayedTimeStart;
						case "11":
							return StartMode.Undefined;
						default:
							return StartMode.ImmediateStart;
					}
				}
				catch
				{
					return StartMode.ImmediateStart;
				}
			}
		}

		public MemoryMode DeviceMemoryMode
		{
			get
			{
				try
				{
					var memoryModeIndicator = StatusBits[statusBitMemoryMode].ToString();
					switch (memoryModeIndicator)
					{
						case "0":
							return MemoryMode.WrapWhenMemoryFull;
						case "1":
							return MemoryMode.StopWhenMemoryFull;
						default:
							return MemoryMode.WrapWhenMemoryFull;
					}
				}
				catch
				{
					return MemoryMode.WrapWhenMemoryFull;
				}
			}
		}

		public UnitOfMeasure DeviceUnitOfMeasure
		{
			get
			{
				try
				{
					// Index 4 of '0' reads as Fahrenheit and '1' as Celsius; AssembleStatusByte
					// writes this position from the numeric value of UnitPreferenceValue, so a
					// round trip relies on that enum agreeing with this mapping.
					var unitPreference = StatusBits[statusBitUnitPreference].ToString();
					switch (unitPreference)
					{
						case "0":
							return UnitOfMeasure.Fahrenheit;
						case "1":
							return UnitOfMeasure.Celsius;
						default:
							return UnitOfMeasure.Fahrenheit;
					}
				}
				catch
				{
					return UnitOfMeasure.Fahrenheit;
				}
			}
		}

		public StopMode DeviceStopMode
		{
			get
			{
				try
				{
					var deviceStopMode = StatusBits[statusBitStopMode].ToString();
					switch (deviceStopMode)
					{
						case "0":
							return StopMode.NeverStop;
						case "1":
							return StopMode.PushButtonStop;
						default:
							return StopMode.NeverStop;
					}
				}
				catch
				{
					return StopMode.NeverStop;
				}
			}
		}

		public bool IsAlarmEnabled
		{
			get
			{
				try
				{
					return StatusBits[statusBitAlarmEnabled].ToString() == "1";
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns the character at index 0 is not used here: this reads index 1, bit 6, as "0" or
		/// "1", and "0" on failure.
		/// </summary>
		public string NewDataFlag
		{
			get
			{
				try
				{
					return StatusBits[statusBitNewDataFlag].ToString();
				}
				catch
				{
					return "0";
				}
			}
		}

		/// <summary>
		/// Reads index 0, bit 7, as text, with "0" on failure.
		/// </summary>
		public string PacketFlag
		{
			get
			{
				try
				{
					return StatusBits[statusBitPacketFlag].ToString();
				}
				catch
				{
					return "0";
				}
			}
		}

		public int DelayedDays
		{
			get
			{
				var bytes = new List<byte>();
				try
				{
					bytes.Add(ConfigBytes[configByteOffsetDelayedTimeDayHigh]);
					bytes.Add(ConfigBytes[configByteOffsetDelayedTimeDayLow]);
					// Offset 2 goes first, which little-endian ToInt16 takes as the low byte: 0x00
					// at offset 1 and 0x05 at offset 2 give 5 days, matching how
					// SaveDeviceConfiguration writes the pair.
					return BitConverter.ToInt16(bytes.ToArray(), 0);
				}
				catch (Exception e)
				{
					return 0;
				}
			}
		}

		public int DelayedHours
		{
			get
			{
				try
				{
					return ConfigBytes[configByteOffsetDelayedTimeHrs];
				}
				catch
				{
					return 0;
				}
			}
		}

		public int DelayedMinutes
		{
			get
			{
				try
				{
					return ConfigBytes[configByteOffsetDelayedTimeMin];
				}
				catch
				{
					return 0;
				}
			}
		}

		public int LoggingIntervalHours
		{
			get
			{
				try
				{
					// Parsing the byte's own text just yields the byte, 0 to 255.
					return int.Parse(ConfigBytes[configByteOffsetIntervalHrs].ToString());
				}
				catch
				{
					return 0;
				}
			}
		}

		public int LoggingIntervalMinutes
		{
			get
			{
				try
				{
					return int.Parse(ConfigBytes[configByteOffsetIntervalMin].ToString());
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Total minutes, e.g. 1 hour and 30 minutes give 90; PrepareTrip copies it to the trip,
		/// and each untimestamped reading is dated that many minutes earlier.
		/// </summary>
		public int LoggingInterval => LoggingIntervalMinutes + (LoggingIntervalHours * 60);

		public float ChannelOneLowAlarm
		{
			get
			{
				try
				{
					// Signed tenths: 0xFF at offset 7 and 0xCE at offset 8 become {0xCE, 0xFF},
					// which little-endian ToInt16 reads as -50, i.e. -5.0. The other three limits
					// decode their pairs the same way.
					var limitBytes = new List<byte> { ConfigBytes[configByteOffsetChan1MinHigh], ConfigBytes[configByteOffsetChan1MinLow] }.ToArray();
					return (float)(BitConverter.ToInt16(limitBytes, 0) / 10.0);
				}
				catch
				{
					return 0;
				}
			}
		}

		public float ChannelOneHighAlarm
		{
			get
			{
				try
				{
					var limitBytes = new List<byte> { ConfigBytes[configByteOffsetChan1MaxHigh], ConfigBytes[configByteOffsetChan1MaxLow] }.ToArray();
					return (float)(BitConverter.ToInt16(limitBytes, 0) / 10.0);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Channel-two limits are held in Celsius; UpdateConfiguration converts them for display
		/// when Fahrenheit is chosen, and SaveDeviceConfiguration converts them back before
		/// writing.
		/// </summary>
		public float ChannelTwoLowAlarm
		{
			get
			{
				try
				{
					var limitBytes = new List<byte> { ConfigBytes[configByteOffsetChan2MinHigh], ConfigBytes[configByteOffsetChan2MinLow] }.ToArray();
					return (float)(BitConverter.ToInt16(limitBytes, 0) / 10.0);
				}
				catch
				{
					return 0;
				}
			}
		}

		public float ChannelTwoHighAlarm
		{
			get
			{
				try
				{
					var limitBytes = new List<byte> { ConfigBytes[configByteOffsetChan2MaxHigh], ConfigBytes[configByteOffsetChan2MaxLow] }.ToArray();
					return (float)(BitConverter.ToInt16(limitBytes, 0) / 10.0);
				}
				catch
				{
					return 0;
				}
			}
		}

		#endregion Configuration Properties

		#region Trip Properties

		public TripViewModel Trip { get; set; }

		/// <summary>
		/// Set by PrepareTrip and cleared when a download starts, is stopped or finalizes, so each
		/// download needs a fresh PrepareTrip.
		/// </summary>
		public bool IsReadyForTripUpload { get; private set; }

		/// <summary>
		/// Counts bytes consumed, not packets: 11 per timestamped or alarm packet, 19 per runtime
		/// packet and 4 per untimestamped reading; the total is passed to TripUploadedPacket.
		/// </summary>
		public int PacketsRead { get; private set; }

		public bool IsUploadingTripData { get; private set; }

		public bool WasTripCanceled { get; private set; }

		/// <summary>
		/// Set by every RaiseCommunicationError call and cleared by PrepareTrip; while it is set,
		/// StartTripDataDownload returns without doing anything.
		/// </summary>
		public bool HasTripUploadErrors { get; private set; }

		public bool HasSuccessfullyUploadedTrip { get; private set; }

		#endregion Trip Properties

		#region Trip Data Workspace

		/// <summary>
		/// Readings after a timestamp are dated progressively earlier, and
		/// HandleDataPacketFinalization treats the first entry as the trip end and the last as its
		/// start.
		/// </summary>
		public List<DeviceDataVm> DataPointsPackets { get; private set; }

		/// <summary>
		/// Carries the last timestamp between packets and is not reset by PrepareTrip; it starts as
		/// DateTime.MinValue, so an untimestamped packet before any timestamped one fails the
		/// subtraction and is reported as an import error.
		/// </summary>
		public DateTime CurrentDataPointTimestamp { get; private set; }

		public List<DeviceAlarmViewModel> AlarmPackets { get; private set; }

		/// <summary>
		/// Cleared by PrepareTrip and filled by a runtime packet; finalization reads it, so a trip
		/// without a runtime packet ends through the error path.
		/// </summary>
		public RunTimeAlarmTimePacket RunTimeAlarmTimePackets { get; private set; }

		public bool ConfigurationSavedSuccessfully { get; private set; }

		/// <summary>
		/// Set only by SuscribeToBluetoothNotifications and cleared by the unsubscribe;
		/// ReadCurrentDeviceConfiguration, StartTripDataDownload and StopTripDataDownload return
		/// silently while it is false.
		/// </summary>
		public bool ReadyToCommunicateViaBluetooth { get; private set; }

		#endregion Trip Data Workspace

		#region Reload Device Methods

		/// <summary>
		/// Copies the toggle selections into the characteristic's mode values and returns the
		/// status byte as decimal text, which SaveDeviceConfiguration turns back into a byte. The
		/// start checks run in order, so the last set flag wins, delayed over push-button over
		/// immediate; with none set, StartModeValue keeps its earlier value.
		/// </summary>
		private string AssembleStatusByte()
		{
			// first assemble and set internal status byte from toggled configuration buttons.
			if (ConfigInfoCharacteristic.ImmediateSelected)
			{
				ConfigInfoCharacteristic.StartModeValue = StartMode.ImmediateStart;
			}
			if (ConfigInfoCharacteristic.PushButtonStartSelected)
			{
				ConfigInfoCharacteristic.StartModeValue = StartMode.PushButtonStart;
			}
			if (ConfigInfoCharacteristic.DelayedStartSelected)
			{
				ConfigInfoCharacteristic.StartModeValue = StartMode.DelayedTimeStart;
			}

			ConfigInfoCharacteristic.StopModeValue = ConfigInfoCharacteristic.NeverStopSelected == true ? StopMode.NeverStop : StopMode.PushButtonStop;
			ConfigInfoCharacteristic.MemoryModeValue =
				ConfigInfoCharacteristic.WrapWhenFullSelected == true ? MemoryMode.WrapWhenMemoryFull : MemoryMode.StopWhenMemoryFull;
			ConfigInfoCharacteristic.UnitPreferenceValue = ConfigInfoCharacteristic.FahrenheitSelected == true ? UnitOfMeasure.Fahrenheit : UnitOfMeasure.Celsius;
			ConfigInfoCharacteristic.AlarmEnabled = ConfigInfoCharacteristic.AlarmEnabledSelected;

			var startModeBits = string.Empty;
			// The start mode becomes two binary digits, matching the slice DeviceStartMode reads
			// at index 6; Undefined and any other value become "11".
			switch (ConfigInfoCharacteristic.StartModeValue)
			{
				case StartMode.ImmediateStart:
					startModeBits = "00";
					break;
				case StartMode.PushButtonStart:
					startModeBits = "01";
					break;
				case StartMode.DelayedTimeStart:
					startModeBits = "10";
					break;
				default:
					startModeBits = "11";
					break;
			}

			var alarmState = ConfigInfoCharacteristic.AlarmEnabled == true ? "1" : "0";
			// Built most significant bit first: packet type, stop, alarm, unit, memory, then the
			// start pair. Each enum cast adds its number as decimal text, so each must be 0 or 1
			// to keep eight digits. If the pieces give "00", "1", "1", "0", "0", "01", the string
			// is 00110001 and the result is "49".
			var statusString = packetTypeConfiguration +
							   ((int)ConfigInfoCharacteristic.StopModeValue) +
							   alarmState +
							   ((int)ConfigInfoCharacteristic.UnitPreferenceValue) +
							   ((int)ConfigInfoCharacteristic.MemoryModeValue) +
							   startModeBits;

			return Convert.ToInt32(statusString, 2).ToString();
		}

		/// <summary>
		/// Top two bits of the status byte that AssembleStatusByte writes.
		/// </summary>
		private static string packetTypeConfiguration = "00";

		private static string packetTypeDateTime = "01";

		private static string packetTypeCommand = "10";

		private static string packetTypeSerialNumber = "11";

		/// <summary>
		/// Suscribes to bluetooth notifications.
		/// </summary>
		public void SuscribeToBluetoothNotifications()
		{
			// Both subscriptions forward the service's error text through RaiseCommunicationError,
			// which also sets HasTripUploadErrors, so a Bluetooth error during a download blocks
			// the next start until PrepareTrip runs.
			MessagingCenter.Subscribe<string, string>(this, BluetoothService.ServiceError, (sender, args) =>
			{
				RaiseCommunicationError("Error", args);
			});
			MessagingCenter.Subscribe<string, string>(this, BluetoothService.BluetoothError, (sender, args) =>
			{
				RaiseCommunicationError("Bluetooth Error", args);
			});
			ReadyToCommunicateViaBluetooth = true;
		}

		/// <summary>
		/// Unsuscribes from bluetooth notifications.
		/// </summary>
		public void UnsuscribeFromBluetoothNotifications()
		{
			// Unsubscribe matches on the subscriber object, this controller, so another controller
			// instance keeps its own subscriptions.
			ReadyToCommunicateViaBluetooth = false;
			MessagingCenter.Unsubscribe<string, string>(this, BluetoothService.ServiceError);
			MessagingCenter.Unsubscribe<string, string>(this, BluetoothService.BluetoothError);
		}

		/// <summary>
		/// Finds the configuration and information services by fixed UUIDs and takes
		/// characteristics by position. Index 0 of the configuration service is the one that
		/// streams trip packets; index 1 receives commands and settings. Any failure is swallowed,
		/// leaving the remaining properties as they were, so a missing service shows up later as
		/// errors from the read and write methods.
		/// </summary>
		public void ReloadCharacteristics()
		{
			try
			{
				ConfigServices = CurrentPeripheral.Services.FirstOrDefault(arg => arg.Id == "4aeab230-9aa6-4ca8-9329-1154c1d88d51");
				ReadingCharacteristic = ConfigServices.Characteristic[0];
				ConfigInfoCharacteristic = ConfigServices.Characteristic[1];
				InfoServices = CurrentPeripheral.Services.FirstOrDefault(arg => arg.Id == "4aeab240-9aa6-4ca8-9329-1154c1d88d51");
				DeviceInfoCharacteristic = InfoServices.Characteristic[0];
			}
			catch (Exception e)
			{
			}
		}

		public async Task ReadDeviceInformation()
		{
			try
			{
				// Each decoding property reads InfoBytes on every access, so a new read updates
				// all of them at once.
				InfoBytes = await CommunicationService.ReadCharacteristic(InfoServices.Guid, DeviceInfoCharacteristic.Id);
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Error", "Unable to read device information");
			}
		}

		public async Task ReadDefaultDeviceConfiguration()
		{
			try
			{
				// Reads the value directly instead of waiting for a notification, and neither
				// updates the characteristic's selections nor raises DeviceConfigurationUpdate,
				// unlike ReadCurrentDeviceConfiguration.
				ConfigBytes = await CommunicationService.ConfigCharacteristics(ConfigServices);
				// Renders byte 0 as eight binary digits, e.g. 49 becomes "00110001", which the
				// mode getters index character by character.
				StatusBits = Convert.ToString(ConfigBytes[configByteOffsetStatusBits], 2).PadLeft(8, '0');
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Error", "Unable to read device configuration");
			}
		}

		/// <summary>
		/// Reads the current device configuration.
		/// </summary>
		/// <returns>The current device configuration.</returns>
		/// <param name="pause">If set to <c>true</c> pause.</param>
		public async Task ReadCurrentDeviceConfiguration(bool pause)
		{
			try
			{
				// Returns with no error and no event when SuscribeToBluetoothNotifications has not
				// run.
				if (!ReadyToCommunicateViaBluetooth)
				{
					return;
				}

				// The handler is registered before the request is written, so the device's reply
				// can reach UpdateConfiguration.
				CommunicationService.Notify(ConfigServices.Guid, ConfigInfoCharacteristic.Id, UpdateConfiguration);
				// pause because of android
				if (pause)
				{
					await Task.Delay(1000);
				}

				// The frame {128, 49, 11, 204} is written twice, each write awaited; a throw skips
				// what remains and raises an error.
				for (var i = 0; i < 2; i++)
				{
					await CommunicationService.WriteCharacteristics(
					ConfigServices.Guid,
					ConfigInfoCharacteristic.Id,
					new[] { StatusByte, MSBByte, StartUploadLSBByte, SecurityByte });
				}
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Error", "Unable to read device configuration");
			}
		}

		/// <summary>
		/// Syncs all device configurations with the passed in configuration bytes.
		/// </summary>
		/// <param name="bytes">Bytes.</param>
		private void UpdateConfiguration(byte[] bytes)
		{
			try
			{
				// This is the notification callback; ConfigBytes and StatusBits are replaced first
				// because every getter read below decodes them.
				ConfigBytes = bytes;
				StatusBits = Convert.ToString(ConfigBytes[configByteOffsetStatusBits], 2).PadLeft(8, '0');
				ConfigInfoCharacteristic.StartModeValue = DeviceStartMode;
				ConfigInfoCharacteristic.MemoryModeValue = DeviceMemoryMode;
				ConfigInfoCharacteristic.UnitPreferenceValue = DeviceUnitOfMeasure;
				ConfigInfoCharacteristic.AlarmEnabled = IsAlarmEnabled;
				ConfigInfoCharacteristic.StopModeValue = DeviceStopMode;
				ConfigInfoCharacteristic.DelayedDays = DelayedDays;
				ConfigInfoCharacteristic.DelayedHours = DelayedHours;
				ConfigInfoCharacteristic.DelayedMinutes = DelayedMinutes;
				ConfigInfoCharacteristic.MinutesLoggingSliderValue = LoggingIntervalMinutes;
				ConfigInfoCharacteristic.HoursLoggingSliderValue = LoggingIntervalHours;
				ConfigInfoCharacteristic.CH1Low = new AlarmReading($"{ChannelOneLowAlarm}");
				ConfigInfoCharacteristic.CH1High = new AlarmReading($"{ChannelOneHighAlarm}");
				ConfigInfoCharacteristic.CH1UnitOfMeasure = "%";
				// UnitPreferenceValue is assigned above, before the channel-two switch that picks
				// the conversion from it; channel one is always labelled "%".
				ConfigInfoCharacteristic.CH2UnitOfMeasure = ConfigInfoCharacteristic.UnitPreferenceValue == UnitOfMeasure.Fahrenheit ? "°F" : "°C";

				// An unrecognised unit leaves CH2Low and CH2High as they were.
				switch (ConfigInfoCharacteristic.UnitPreferenceValue)
				{
					case UnitOfMeasure.Fahrenheit:
						ConfigInfoCharacteristic.CH2Low =
							new AlarmReading($"{UnitConverters.BLEConvertToFahrenheit(ChannelTwoLowAlarm)}");
						ConfigInfoCharacteristic.CH2High =
							new AlarmReading($"{UnitConverters.BLEConvertToFahrenheit(ChannelTwoHighAlarm)}");
						break;
					case UnitOfMeasure.Celsius:
						ConfigInfoCharacteristic.CH2Low = new AlarmReading($"{ChannelTwoLowAlarm}");
						ConfigInfoCharacteristic.CH2High = new AlarmReading($"{ChannelTwoHighAlarm}");
						break;
				}

				// The toggle flags are rebuilt from the decoded values, the inverse of
				// AssembleStatusByte, before listeners are told through DeviceConfigurationUpdate.
				UpdateAlarmStateForConfiguration();
				UpdateMemoryModeForConfigurationMode();
				UpdateStartModeForConfigurationMode();
				UpdateStopModeForConfigurationMode();
				UpdateUnitPreferenceForConfigurationMode();

				RaiseDeviceConfigurationUpdate();
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Error", "Unable to read device configuration");
			}
		}

		private void UpdateAlarmStateForConfiguration()
		{
			ConfigInfoCharacteristic.AlarmEnabledSelected = ConfigInfoCharacteristic.AlarmEnabled;
			ConfigInfoCharacteristic.AlarmDisabledSelected = !ConfigInfoCharacteristic.AlarmEnabled;
		}

		/// <summary>
		/// An unrecognised mode clears both toggles, which AssembleStatusByte would read back as
		/// StopWhenMemoryFull.
		/// </summary>
		private void UpdateMemoryModeForConfigurationMode()
		{
			switch (ConfigInfoCharacteristic.MemoryModeValue)
			{
				case MemoryMode.WrapWhenMemoryFull:
					ConfigInfoCharacteristic.WrapWhenFullSelected = true;
					ConfigInfoCharacteristic.StopWhenFullSelected = false;
					break;
				case MemoryMode.StopWhenMemoryFull:
					ConfigInfoCharacteristic.WrapWhenFullSelected = false;
					ConfigInfoCharacteristic.StopWhenFullSelected = true;
					break;
				default:
					ConfigInfoCharacteristic.WrapWhenFullSelected = false;
					ConfigInfoCharacteristic.StopWhenFullSelected = false;
					break;
			}
		}

		/// <summary>
		/// Undefined or an unknown value clears all three start toggles, so a later
		/// AssembleStatusByte keeps StartModeValue and writes it as "11".
		/// </summary>
		private void UpdateStartModeForConfigurationMode()
		{
			switch (ConfigInfoCharacteristic.StartModeValue)
			{
				case StartMode.ImmediateStart:
					ConfigInfoCharacteristic.ImmediateSelected = true;
					ConfigInfoCharacteristic.PushButtonStartSelected = false;
					ConfigInfoCharacteristic.DelayedStartSelected = false;
					break;
				case StartMode.PushButtonStart:
					ConfigInfoCharacteristic.ImmediateSelected = false;
					ConfigInfoCharacteristic.PushButtonStartSelected = true;
					ConfigInfoCharacteristic.DelayedStartSelected = false;
					break;
				case StartMode.DelayedTimeStart:
					ConfigInfoCharacteristic.ImmediateSelected = false;
					ConfigInfoCharacteristic.PushButtonStartSelected = false;
					ConfigInfoCharacteristic.DelayedStartSelected = true;
					break;
				case StartMode.Undefined:
					ConfigInfoCharacteristic.ImmediateSelected = false;
					ConfigInfoCharacteristic.PushButtonStartSelected = false;
					ConfigInfoCharacteristic.DelayedStartSelected = false;
					break;
				default:
					ConfigInfoCharacteristic.ImmediateSelected = false;
					ConfigInfoCharacteristic.PushButtonStartSelected = false;
					ConfigInfoCharacteristic.DelayedStartSelected = false;
					break;
			}
		}

		/// <summary>
		/// Updates the stop mode for configuration mode.
		/// </summary>
		private void UpdateStopModeForConfigurationMode()
		{
			// An unknown value clears both toggles, which AssembleStatusByte would read back as
			// PushButtonStop.
			switch (ConfigInfoCharacteristic.StopModeValue)
			{
				case StopMode.NeverStop:
					ConfigInfoCharacteristic.NeverStopSelected = true;
					ConfigInfoCharacteristic.PushButtonStopSelected = false;
					break;
				case StopMode.PushButtonStop:
					ConfigInfoCharacteristic.NeverStopSelected = false;
					ConfigInfoCharacteristic.PushButtonStopSelected = true;
					break;
				default:
					ConfigInfoCharacteristic.NeverStopSelected = false;
					ConfigInfoCharacteristic.PushButtonStopSelected = false;
					break;
			}
		}

		/// <summary>
		/// An unknown value clears both toggles, which AssembleStatusByte would read back as
		/// Celsius.
		/// </summary>
		private void UpdateUnitPreferenceForConfigurationMode()
		{
			switch (ConfigInfoCharacteristic.UnitPreferenceValue)
			{
				case UnitOfMeasure.Fahrenheit:
					ConfigInfoCharacteristic.FahrenheitSelected = true;
					ConfigInfoCharacteristic.CelsiusSelected = false;
					break;
				case UnitOfMeasure.Celsius:
					ConfigInfoCharacteristic.FahrenheitSelected = false;
					ConfigInfoCharacteristic.CelsiusSelected = true;
					break;
				default:
					ConfigInfoCharacteristic.FahrenheitSelected = false;
					ConfigInfoCharacteristic.CelsiusSelected = false;
					break;
			}
		}

		#endregion Reload Device Methods

		#region Save and Update Device Configuration Methods

		/// <summary>
		/// Builds the 16-byte configuration frame from the characteristic's edited values, then
		/// writes a clock frame and the configuration frame to the configuration characteristic.
		/// Any exception, from parsing a limit, an out-of-range byte or a failed write, leaves
		/// ConfigurationSavedSuccessfully false and raises a Configuration Error.
		/// ReadyToCommunicateViaBluetooth is not checked here.
		/// </summary>
		public async Task SaveDeviceConfiguration()
		{
			try
			{
				var configInfoCharacteristicBytes = new byte[16];
				ConfigurationSavedSuccessfully = false;

				// status bits
				configInfoCharacteristicBytes[configByteOffsetStatusBits] = Convert.ToByte(AssembleStatusByte());

				// delayed time 
				if (ConfigInfoCharacteristic.StartModeValue != StartMode.DelayedTimeStart)
				{
					// Delay fields are zeroed for every other start mode, so stored delay values
					// are not sent.
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeDayLow] = BitConverter.GetBytes(0)[0];
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeDayHigh] = BitConverter.GetBytes(0)[0];
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeHrs] = BitConverter.GetBytes(0)[0];
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeMin] = BitConverter.GetBytes(0)[0];
				}
				else
				{
					// pack delayed time
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeDayLow] =
						BitConverter.GetBytes(ConfigInfoCharacteristic.DelayedDays)[1];
					// GetBytes puts the low byte of days first, so index 1 goes to offset 1 and
					// index 0 to offset 2: 5 days become 0x00 at offset 1 and 0x05 at offset 2, as
					// DelayedDays expects.
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeDayHigh] =
						BitConverter.GetBytes(ConfigInfoCharacteristic.DelayedDays)[0];
					// Hours and minutes send only their low byte, so values above 255 wrap.
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeHrs] =
						BitConverter.GetBytes(ConfigInfoCharacteristic.DelayedHours)[0];
					configInfoCharacteristicBytes[configByteOffsetDelayedTimeMin] =
						BitConverter.GetBytes(ConfigInfoCharacteristic.DelayedMinutes)[0];
				}

				// logging interval
				var intervalHrs =
					Convert.ToString(ConfigInfoCharacteristic.HoursLoggingSliderValue, 2).PadLeft(8, '0');
				var intervalMin = Convert
					.ToString(ConfigInfoCharacteristic.MinutesLoggingSliderValue, 2)
					.PadLeft(8, '0');
				// The binary round trip returns the slider value unchanged; Convert.ToByte throws
				// above 255, which fails the whole save.
				configInfoCharacteristicBytes[configByteOffsetIntervalHrs] = Convert.ToByte(Convert.ToInt32(intervalHrs, 2));
				configInfoCharacteristicBytes[configByteOffsetIntervalMin] = Convert.ToByte(Convert.ToInt32(intervalMin, 2));

				// first array
				var ch1LowBytes = BitConverter.GetBytes((short)(float.Parse(ConfigInfoCharacteristic.CH1Low.Value) * 10));
				// Limits are scaled to signed tenths and truncated by the short cast: 25.5 becomes
				// 255, bytes {0xFF, 0x00}, and the high byte goes to the lower offset, matching
				// the decoders.
				configInfoCharacteristicBytes[configByteOffsetChan1MinLow] = ch1LowBytes[1];
				configInfoCharacteristicBytes[configByteOffsetChan1MinHigh] = ch1LowBytes[0];

				// second array
				var ch1HighBytes = BitConverter.GetBytes((short)(float.Parse(ConfigInfoCharacteristic.CH1High.Value) * 10));
				configInfoCharacteristicBytes[configByteOffsetChan1MaxLow] = ch1HighBytes[1];
				configInfoCharacteristicBytes[configByteOffsetChan1MaxHigh] = ch1HighBytes[0];

				// third array
				var channelTwoLow = float.Parse(ConfigInfoCharacteristic.CH2Low.Value);
				var channelTwoHigh = float.Parse(ConfigInfoCharacteristic.CH2High.Value);
				// Channel-two limits are entered in the display unit; with Fahrenheit selected
				// they are converted back to Celsius, the inverse of UpdateConfiguration.
				if (ConfigInfoCharacteristic.UnitPreferenceValue == UnitOfMeasure.Fahrenheit)
				{
					channelTwoLow = UnitConverters.BLEConvertToCelsius(channelTwoLow);
					channelTwoHigh = UnitConverters.BLEConvertToCelsius(channelTwoHigh);
				}

				var ch2LowBytes = BitConverter.GetBytes((short)(channelTwoLow * 10));
				configInfoCharacteristicBytes[configByteOffsetChan2MinLow] = ch2LowBytes[1];
				configInfoCharacteristicBytes[configByteOffsetChan2MinHigh] = ch2LowBytes[0];

				// fourth array
				var ch2HighBytes = BitConverter.GetBytes((short)(channelTwoHigh * 10));
				configInfoCharacteristicBytes[configByteOffsetChan2MaxLow] = ch2HighBytes[1];
				configInfoCharacteristicBytes[configByteOffsetChan2MaxHigh] = ch2HighBytes[0];

				// fifth array
				configInfoCharacteristicBytes[configByteOffsetSecurityByte] = SecurityByte;

				// date
				var zeroByte = BitConverter.GetBytes(0)[0];
				var minute = BitConverter.GetBytes(DateTime.Now.Minute)[0];
				var hour = BitConverter.GetBytes(DateTime.Now.Hour)[0];
				var day = BitConverter.GetBytes(DateTime.Now.Day)[0];
				var month = BitConverter.GetBytes(DateTime.Now.Month)[0];
				var yearLow = BitConverter.GetBytes(DateTime.Now.Year)[0];
				var yearHigh = BitConverter.GetBytes(DateTime.Now.Year)[1];
				// Going by the values assigned above, the frame is SetDateTimeByte (64), the
				// year's high and then low byte, month, day, hour, minute, a zero byte and
				// SecurityByte, nine bytes taken from local time.
				var dateTimeBits = new List<byte>
				{
					SetDateTimeByte,
					yearHigh,
					yearLow,
					month,
					day,
					hour,
					minute,
					zeroByte,
					SecurityByte
				};

				// The clock goes first; if that write throws, the configuration frame is never
				// sent.
				await CommunicationService.WriteCharacteristics(ConfigServices.Guid, ConfigInfoCharacteristic.Id, dateTimeBits.ToArray());

				await CommunicationService.WriteCharacteristics(ConfigServices.Guid, ConfigInfoCharacteristic.Id, configInfoCharacteristicBytes);

				ConfigurationSavedSuccessfully = true;
			}
			catch (Exception e)
			{
				ConfigurationSavedSuccessfully = false;
				RaiseCommunicationError("Configuration Error", "Unable to save device configuration.");
			}
		}

		#endregion Save and Update Device Configuration Methods

		#region Download and Import Methods

		/// <summary>
		/// Starts a new trip workspace and must run before StartTripDataDownload, which refuses
		/// while IsReadyForTripUpload is false. Metadata comes from the current decoded values, so
		/// after failed reads the serial number is "n/a" and the limits are 0. Resetting
		/// HasTripUploadErrors here is what re-enables a download after an earlier error.
		/// </summary>
		public void PrepareTrip(UserViewModel loggedInUser)
		{
			Trip = new TripViewModel();
			DataPointsPackets = new List<DeviceDataVm>();
			AlarmPackets = new List<DeviceAlarmViewModel>();
			RunTimeAlarmTimePackets = null;
			Trip.AccountId = loggedInUser.AccountId;
			Trip.DeviceModelId = ModelID;
			Trip.SerialNumber = SerialNumber;
			Trip.IsAlarmEnabled = IsAlarmEnabled;
			Trip.LoggingInterval = LoggingInterval;
			Trip.Settings = new ObservableCollection<TripSettingViewModel>();
			Trip.TripUploadData = new ObservableCollection<DeviceDataVm>();
			Trip.TripUploadEvents = new ObservableCollection<DeviceAlarmViewModel>();
			var firstSetting = new TripSettingViewModel(loggedInUser.UserPreferences);
			firstSetting.ChannelName = Sensors.Sensor1;
			firstSetting.Min = ChannelOneLowAlarm;
			firstSetting.Max = ChannelOneHighAlarm;
			firstSetting.DataType = "Humidity";
			// On a two-channel device the humidity setting is added first, so Settings[0] is
			// Sensor1 and Settings[1] is Sensor2. Otherwise only the temperature setting exists,
			// named Sensor1 and carrying the channel-two limits. HandleDataPacketAlarm depends on
			// this order when it looks up a setting by channel number.
			if (Channels == 2)
			{
				Trip.Settings.Add(firstSetting);
			}
			var secondSetting = new TripSettingViewModel(loggedInUser.UserPreferences);
			secondSetting.ChannelName = Channels == 2 ? Sensors.Sensor2 : Sensors.Sensor1;
			secondSetting.Min = ChannelTwoLowAlarm;
			secondSetting.Max = ChannelTwoHighAlarm;
			secondSetting.DataType = "Temperature";
			Trip.Settings.Add(secondSetting);
			HasSuccessfullyUploadedTrip = false;
			IsReadyForTripUpload = true;
			WasTripCanceled = false;
			HasTripUploadErrors = false;
			PacketsRead = 0;
		}

		/// <summary>
		/// Notification callback for the reading characteristic: byte 0 picks the handler, and
		/// unknown types are ignored with no count and no error. An empty notification throws on
		/// bytes[0] and is reported, and later packets are still handled.
		/// </summary>
		private void UpdateTripDataAndEvents(byte[] bytes)
		{
			try
			{
				switch (bytes[0])
				{
					case 0:
						HandleDataPacketWithTimestamp(bytes);
						break;

					case 1:
						HandleDataPacketWithoutTimestamp(bytes);
						break;

					case 2:
						HandleDataPacketAlarm(bytes);
						break;

					case 3:
						HandleDataPacketRuntimeAlarmTime(bytes);
						break;

					case 4:
						HandleDataPacketFinalization();
						break;
				}
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Trip Upload Error", "Unable to upload device trip data.");
			}
		}

		/// <summary>
		/// Sets the running timestamp and adds one reading. PacketsRead grows by 11 before parsing,
		/// so a packet with an invalid date still counts but adds no readings.
		/// </summary>
		private void HandleDataPacketWithTimestamp(byte[] bytes)
		{
			try
			{
				if (bytes.Length < 11)
				{
					RaiseCommunicationError("Packet Error", "Malformed Data Packet: Trip Data with timestamp.");
					return;
				}

				PacketsRead += 11;
				RaiseTripUploadedPacket(PacketsRead);
				// Offset 6 goes first, so offset 5 is the high byte: 0x01 at 5 and 0x02 at 6 give
				// 0x0102, 258. Seconds are always 0, and an impossible month or day makes the
				// DateTime constructor throw.
				var year = BitConverter.ToInt16(new List<byte> { bytes[tripDataOffsetYearMSB], bytes[tripDataOffsetYearLSB] }.ToArray(), 0);
				var month = bytes[tripDataOffsetMonth];
				var day = bytes[tripDataOffsetDay];
				var hour = bytes[tripDataOffsetHour];
				var minutes = bytes[tripDataOffsetMinutes];
				CurrentDataPointTimestamp = new DateTime(year, month, day, hour, minutes, 0);
				ReadDataPointsForChannels(bytes, 0);
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Packet Error", "Data Import Error: In data packet with timestamp.");
			}
		}

		/// <summary>
		/// Reads one four-byte reading per step. For a 13-byte packet, index takes 0, 4 and 8,
		/// giving three readings, and stops at 12. For a 10-byte packet it reads two readings, then
		/// reports a malformed packet at index 8 and keeps the two already added.
		/// </summary>
		private void HandleDataPacketWithoutTimestamp(byte[] bytes)
		{
			try
			{
				var index = 0;
				while (index < (bytes.Length - 1))
				{
					if ((index + tripDataChannelBytes) >= bytes.Length)
					{
						RaiseCommunicationError("Packet Error", "Malformed Data Packet: Trip Data without timestamp.");
						return;
					}

					// The step back happens before reading, so the first reading here is one
					// interval older than the timestamped one; with a LoggingInterval of 0 all
					// readings share one time.
					CurrentDataPointTimestamp = CurrentDataPointTimestamp.Subtract(TimeSpan.FromMinutes(Trip.LoggingInterval));
					ReadDataPointsForChannels(bytes, index);
					index += tripDataChannelBytes;
					PacketsRead += tripDataChannelBytes;
					RaiseTripUploadedPacket(PacketsRead);
				}
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Packet Error", "Data Import Error: In data packet without timestamp.");
			}
		}

		/// <summary>
		/// Builds up to two readings from the four bytes after offset, passing the high-order byte
		/// before the low-order one. Only a two-channel device reads the first pair, as Sensor1;
		/// otherwise only the second pair is read, labelled Sensor1. A reading the factory declines
		/// is skipped without error.
		/// </summary>
		private void ReadDataPointsForChannels(IReadOnlyList<byte> bytes, int offset)
		{
			if (Channels == 2 && DeviceDataVmFactory.TryCreate(
			Trip.AccountId,
			Trip.SerialNumber,
			Sensors.Sensor1,
			CurrentDataPointTimestamp,
			bytes[offset + tripDataOffsetChan1ReadingMSB],
			bytes[offset + tripDataOffsetChan1ReadingLSB],
			out var dataForChannelOne))
			{
				DataPointsPackets.Add(dataForChannelOne);
			}

			if (DeviceDataVmFactory.TryCreate(
			Trip.AccountId,
			Trip.SerialNumber,
			Channels == 2 ? Sensors.Sensor2 : Sensors.Sensor1,
			CurrentDataPointTimestamp,
			bytes[offset + tripDataOffsetChan2ReadingMSB],
			bytes[offset + tripDataOffsetChan2ReadingLSB],
			out var dataForChannelTwo))
			{
				DataPointsPackets.Add(dataForChannelTwo);
			}
		}

		/// <summary>
		/// Decodes one alarm event with its own timestamp: a channel byte of 0 means Sensor1 and
		/// any other value Sensor2, forced to Sensor1 when Channels is 1.
		/// </summary>
		private void HandleDataPacketAlarm(byte[] bytes)
		{
			try
			{
				if (bytes.Length < 11)
				{
					RaiseCommunicationError("Packet Error", "Malformed Data Packet: Alarm packet.");
					return;
				}

				PacketsRead += 11;
				RaiseTripUploadedPacket(PacketsRead);
				var alarmViewModel = new DeviceAlarmViewModel();
				alarmViewModel.Channel = bytes[tripDataOffsetAlarmChannels] == 0 ? Sensors.Sensor1 : Sensors.Sensor2;
				if (Channels == 1)
				{
					alarmViewModel.Channel = Sensors.Sensor1;
				}
				// Codes 0 to 12 map to AlarmState values; any other code leaves AlarmState at the
				// new view model's default.
				switch (bytes[tripDataOffsetAlarmState])
				{
					case 0:
						alarmViewModel.AlarmState = AlarmState.ChanLowHigh;
						break;

					case 1:
						alarmViewModel.AlarmState = AlarmState.ChanLowLow;
						break;

					case 2:
						alarmViewModel.AlarmState = AlarmState.ChanHighHigh;
						break;

					case 3:
						alarmViewModel.AlarmState = AlarmState.ChanHighLow;
						break;

					case 4:
						alarmViewModel.AlarmState = AlarmState.ChanLowCleared;
						break;

					case 5:
						alarmViewModel.AlarmState = AlarmState.ChanChanHighCleared;
						break;

					case 6:
						alarmViewModel.AlarmState = AlarmState.ChanLowStart;
						break;

					case 7:
						alarmViewModel.AlarmState = AlarmState.ChanHighStart;
						break;

					case 8:
						alarmViewModel.AlarmState = AlarmState.ChanNormalStart;
						break;

					case 9:
						alarmViewModel.AlarmState = AlarmState.ImmediateStart;
						break;

					case 10:
						alarmViewModel.AlarmState = AlarmState.PushStart;
						break;

					case 11:
						alarmViewModel.AlarmState = AlarmState.Date;
						break;

					case 12:
						alarmViewModel.AlarmState = AlarmState.Stop;
						break;
				}
				alarmViewModel.SerialNumber = Trip.SerialNumber;
				alarmViewModel.UiType = default(UiType);
				var alarmDataBytes = new List<byte>();
				alarmDataBytes.Add(bytes[tripDataOffsetAlarmDataMSB]);
				alarmDataBytes.Add(bytes[tripDataOffsetAlarmDataLSB]);
				// Signed tenths with offset 3 as the high byte: 0x00 at 3 and 0xF5 at 4 give 245,
				// stored as the text "24.5".
				alarmViewModel.AlarmData = (BitConverter.ToInt16(alarmDataBytes.ToArray(), 0) / 10.0).ToString();
				alarmViewModel.AccountId = Trip.AccountId;
				var year = BitConverter.ToInt16(new List<byte> { bytes[tripDataOffsetYearMSB], bytes[tripDataOffsetYearLSB] }.ToArray(), 0);
				var month = bytes[tripDataOffsetMonth];
				var day = bytes[tripDataOffsetDay];
				var hour = bytes[tripDataOffsetHour];
				var minutes = bytes[tripDataOffsetMinutes];
				alarmViewModel.Timestamp = new DateTime(year, month, day, hour, minutes, 0);
				// The channel number is the last character of the channel name, so a name ending
				// in 2 selects Settings[1]; a non-digit ending makes int.Parse throw and reports
				// an import error, and an out-of-range number only skips the setting copy.
				var chanIndex = int.Parse(alarmViewModel.Channel.Substring(alarmViewModel.Channel.Length - 1, 1));
				if ((chanIndex > 0) && (chanIndex <= Trip.Settings.Count))
				{
					var setting = Trip.Settings[chanIndex - 1];
					alarmViewModel.DataType = setting.DataType;
					alarmViewModel.UnitLabel = setting.UnitLabel;
					var deviceSettingVm = new DeviceSettingVm()
					{
						SerialNumber = Trip.SerialNumber,
						AccountId = Trip.AccountId,
						Channel = chanIndex,
						ChannelName = alarmViewModel.Channel,
						Min = setting.Min,
						Max = setting.Max,
						DataType = setting.DataType,
						UnitLabel = setting.UnitLabel
					};
					alarmViewModel.DeviceSettings.Add(deviceSettingVm);
				}
				AlarmPackets.Add(alarmViewModel);
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Packet Error", "Data Import Error: In data packet alarm.");
			}
		}

		/// <summary>
		/// Needs 19 bytes and replaces any earlier runtime record with the run time, per-channel
		/// alarm durations, the stored data-point count, the alarm wrap flag and the event count.
		/// </summary>
		private void HandleDataPacketRuntimeAlarmTime(byte[] bytes)
		{
			try
			{
				if (bytes.Length < 19)
				{
					RaiseCommunicationError("Packet Error", "Malformed Data Packet: Runtime alarm packet.");
					return;
				}

				PacketsRead += 19;
				RaiseTripUploadedPacket(PacketsRead);
				RunTimeAlarmTimePackets = new RunTimeAlarmTimePacket();
				RunTimeAlarmTimePackets.RunTime = new TimeFormat();

				// Run-time days are rebuilt with offset 1 as the high byte. The channel alarm days
				// below are read in place, where little-endian ToInt16 takes the lower offset as
				// the low byte: 0x05 at 5 and 0x00 at 6 give 5.
				var daysBytes = new List<byte> { bytes[tripDataOffsetRuntimeDaysMSB], bytes[tripDataOffsetRuntimeDaysLSB] };
				RunTimeAlarmTimePackets.RunTime.Days =
				BitConverter.ToInt16(daysBytes.ToArray(), tripDataOffsetRuntimeDays);
				RunTimeAlarmTimePackets.RunTime.Hours = bytes[tripDataOffsetRuntimeHours];
				RunTimeAlarmTimePackets.RunTime.Minutes = bytes[tripDataOffsetRuntimeMinutes];
				RunTimeAlarmTimePackets.CH1AlarmTime = new TimeFormat();
				RunTimeAlarmTimePackets.CH1AlarmTime.Days =
				BitConverter.ToInt16(bytes, tripDataOffsetRuntimeChan1Days);
				RunTimeAlarmTimePackets.CH1AlarmTime.Hours =
				bytes[tripDataOffsetRuntimeChan1Hours];
				RunTimeAlarmTimePackets.CH1AlarmTime.Minutes =
				bytes[tripDataOffsetRuntimeChan1Minutes];
				RunTimeAlarmTimePackets.CH2AlarmTime = new TimeFormat();
				RunTimeAlarmTimePackets.CH2AlarmTime.Days =
				BitConverter.ToInt16(bytes, tripDataOffsetRuntimeChan2Days);
				RunTimeAlarmTimePackets.CH2AlarmTime.Hours =
				bytes[tripDataOffsetRuntimeChan2Hours];
				RunTimeAlarmTimePackets.CH2AlarmTime.Minutes =
				bytes[tripDataOffsetRuntimeChan2Minutes];
				// The count is rebuilt with offset 13 as the most significant byte: 0x00, 0x00,
				// 0x01, 0x2C at offsets 13 to 16 give 300.
				var pointsBytes = new List<byte> { bytes[tripDataOffsetRuntimeDataPacketsD], bytes[tripDataOffsetRuntimeDataPacketsC], bytes[tripDataOffsetRuntimeDataPacketsB], bytes[tripDataOffsetRuntimeDataPacketsA] };
				RunTimeAlarmTimePackets.DataPointsCount = BitConverter.ToInt32(pointsBytes.ToArray(), 0);
				RunTimeAlarmTimePackets.IsAlarmWrapped =
				bytes[tripDataOffsetRuntimeAlarmWrap] == 1;
				RunTimeAlarmTimePackets.AlarmEventsCount =
				bytes[tripDataOffsetRuntimeAlarmEvents];
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Packet Error", "Data Import Error: In data packet runtime alarm.");
			}
		}

		/// <summary>
		/// Moves the workspace into Trip and ends the download. The first reading becomes EndDate
		/// and the last StartDate, and with no readings the dates stay as they were. A missing
		/// runtime packet makes the IsAlarmWrapped read throw, so nothing more is copied and an
		/// error is raised, but the flags are still reset and TripUploadEnded still fires.
		/// </summary>
		private void HandleDataPacketFinalization()
		{
			try
			{
				// trip data
				if (DataPointsPackets.Any())
				{
					Trip.EndDate = DataPointsPackets[0].Timestamp;
					Trip.StartDate = DataPointsPackets[DataPointsPackets.Count - 1].Timestamp;
				}

				Trip.IsAlarmWrapped = RunTimeAlarmTimePackets.IsAlarmWrapped;
				// Trip gets new collections built from the lists, so clearing the lists below does
				// not empty the trip.
				Trip.TripUploadData = new ObservableCollection<DeviceDataVm>(DataPointsPackets);
				Trip.TripUploadEvents = new ObservableCollection<DeviceAlarmViewModel>(AlarmPackets);
				HasSuccessfullyUploadedTrip = true;
				DataPointsPackets.Clear();
				AlarmPackets.Clear();
				// The close is started without being awaited, so its result and any exception are
				// not observed here, and TripUploadEnded can fire before it completes.
				Task.Run(async () => { return await CommunicationService.CloseConnection(); });
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Packet Error", "Data Import Error: Unable to finalize import.");
			}
			// These lines run on both the success and the error path.
			IsUploadingTripData = false;
			IsReadyForTripUpload = false;
			RaiseTripUploadEnded();
		}

		/// <summary>
		/// Starts the trip data download.
		/// </summary>
		/// <returns>The trip data download.</returns>
		public async Task StartTripDataDownload(bool pause = false)
		{
			try
			{
				// The guards run in this order, and only the not-prepared case raises an error: a
				// download already running, an earlier error or missing subscriptions all make the
				// call return silently.
				if (IsUploadingTripData)
				{
					return;
				}

				if (HasTripUploadErrors)
				{
					return;
				}

				if (!IsReadyForTripUpload)
				{
					RaiseCommunicationError(
					"Not Ready",
					"Trip needs to be prepared before starting upload.");
					return;
				}

				if (!ReadyToCommunicateViaBluetooth)
				{
					return;
				}

				// set flags
				PacketsRead = 0;
				HasSuccessfullyUploadedTrip = false;
				IsUploadingTripData = true;
				IsReadyForTripUpload = false;
				WasTripCanceled = false;
				HasTripUploadErrors = false;
				RaiseTripUploadStarted();
				// Packets arrive on the reading characteristic while the command {128, 49, 10,
				// 204} goes to the configuration characteristic; registering first lets the first
				// reply reach UpdateTripDataAndEvents.
				CommunicationService.Notify(ConfigServices.Guid, ReadingCharacteristic.Id, UpdateTripDataAndEvents);

				// pause for android
				if (pause)
				{
					await Task.Delay(1000);
				}

				await CommunicationService.WriteCharacteristics(
				ConfigServices.Guid,
				ConfigInfoCharacteristic.Id,
				new[] { StatusByte, MSBByte, StartDownloadLSBByte, SecurityByte });
			}
			catch (Exception e)
			{
				// A failed start leaves no download running, so a later start is not skipped.
				IsUploadingTripData = false;
				RaiseCommunicationError("Error", "Unable to start data download.");
			}
		}

		/// <summary>
		/// Stops the trip data download.
		/// </summary>
		/// <returns>The trip data download.</returns>
		public async Task StopTripDataDownload()
		{
			try
			{
				// Acts only while a download is running. The flags and TripUploadCanceled change
				// before the stop command {128, 49, 12, 204} is written, so they change even if
				// that write fails.
				if (!IsUploadingTripData)
				{
					return;
				}

				if (!ReadyToCommunicateViaBluetooth)
				{
					return;
				}

				IsUploadingTripData = false;
				IsReadyForTripUpload = false;
				WasTripCanceled = true;
				HasSuccessfullyUploadedTrip = false;
				RaiseTripUploadCanceled();
				await CommunicationService.WriteCharacteristics(
				ConfigServices.Guid,
				ConfigInfoCharacteristic.Id,
				new[] { StatusByte, MSBByte, StopDownloadLSBByte, SecurityByte });
			}
			catch (Exception e)
			{
				RaiseCommunicationError("Error", "Unable to stop data download.");
			}
		}

		#endregion Download and Import Methods

		#region Report Import and Download Progress

		/// <summary>
		/// Communication error delegate.
		/// Class will fire this delegate if there is a communication error.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="message">Message.</param>
		public delegate void CommunicationErrorDelegate(string title, string message);

		public event CommunicationErrorDelegate CommunicationError;

		/// <summary>
		/// Every failure in the class passes through here, so failed configuration reads and saves
		/// also set HasTripUploadErrors and block StartTripDataDownload until PrepareTrip. Handlers
		/// run on the calling thread, which for packets is the thread delivering the notification.
		/// </summary>
		private void RaiseCommunicationError(string title, string message)
		{
			if (CommunicationError != null)
			{
				CommunicationError(title, message);
			}

			HasTripUploadErrors = true;
		}

		/// <summary>
		/// Device ready delegate.
		/// Class will fire this delegate if the class is done communicating with the device via bluetooth.
		/// </summary>
		public delegate void TraceableDeviceCommandDelegate();

		/// <summary>
		/// Raised by StartTripDataDownload after its flags are set and before the notification is
		/// registered.
		/// </summary>
		public event TraceableDeviceCommandDelegate TripUploadStarted;

		private void RaiseTripUploadStarted()
		{
			if (TripUploadStarted != null)
			{
				TripUploadStarted();
			}
		}

		/// <summary>
		/// Raised at the end of finalization on both its success and its error path.
		/// </summary>
		public event TraceableDeviceCommandDelegate TripUploadEnded;

		private void RaiseTripUploadEnded()
		{
			if (TripUploadEnded != null)
			{
				TripUploadEnded();
			}
		}

		/// <summary>
		/// Raised by StopTripDataDownload before the stop command is written.
		/// </summary>
		public event TraceableDeviceCommandDelegate TripUploadCanceled;

		/// <summary>
		/// Trips the upload canceled.
		/// </summary>
		private void RaiseTripUploadCanceled()
		{
			if (TripUploadCanceled != null)
			{
				TripUploadCanceled();
			}
		}

		public delegate void TripUploadedPacketDelegate(int count);

		/// <summary>
		/// Receives PacketsRead, a running byte count rather than a packet count.
		/// </summary>
		public event TripUploadedPacketDelegate TripUploadedPacket;

		private void RaiseTripUploadedPacket(int count)
		{
			if (TripUploadedPacket != null)
			{
				TripUploadedPacket(count);
			}
		}

		/// <summary>
		/// Raised only by UpdateConfiguration, once the characteristic and its toggles reflect the
		/// latest notification.
		/// </summary>
		public event TraceableDeviceCommandDelegate DeviceConfigurationUpdate;

		private void RaiseDeviceConfigurationUpdate()
		{
			if (DeviceConfigurationUpdate != null)
			{
				DeviceConfigurationUpdate();
			}
		}

		#endregion Report Import and Download Progress
	}
}
