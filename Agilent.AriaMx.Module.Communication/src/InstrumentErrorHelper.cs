/*
 * Turns instrument error codes and calibration warning IDs into localized, human-readable text.
 * Each InstrumentError value is mapped by an explicit switch to a resource key, and
 * LocalizationManager resolves that key. Error codes that arrive as strings in ErrorList entries
 * are first parsed into the enum and then go through the same switch. Two list formatters build
 * numbered, newline-separated messages: one from a collection of ErrorList entries, and one from a
 * calibration-failed flag plus a collection of WarningList entries. Warning IDs become keys by
 * adding a prefix rather than through a switch. The class keeps no fields, so its methods can be
 * called in any order.
 */
using System;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Static and without fields: each method's result depends only on its arguments and on what
    /// the localization lookup returns for the keys it builds.
    /// </summary>
    public static class InstrumentErrorHelper
    {
        #region StringTable
        /// <summary>
        /// Maps one enum value to localized text by choosing a fixed resource key and passing it to
        /// LocalizationManager.GetLocalizedString. Every case returns directly, so no case can fall
        /// through into the next. GetFormatedErrorDescription calls this after parsing a string
        /// code, and so do both instrument-error paths of this class.
        /// </summary>
        public static string GetDescription(InstrumentError errorCode)
        {
            // Most keys are "Instrument_" plus the member name in upper case, but not all of them.
            // Main_FPGA_Error maps to Instrument_MAIN_FPGA, PeltierOutOfRange to
            // Instrument_PELTIER_OOR, and DiagnosticNotExecuted to Instrument_DIAG_NOT_EXECUTED. A
            // key therefore cannot be derived from the name. Each new enum member needs its own
            // case here and a matching resource entry, or it falls to the default branch.
            switch (errorCode)
            {
                // The lookup matches the literal key string; the casing or style of the enum
                // member name plays no part, as the mixed naming of the members below shows.
                case InstrumentError.MemoryAllocFail:
                    return LocalizationManager.GetLocalizedString("Instrument_MEMORY_ALLOC_FAIL");

                case InstrumentError.FileNotExist:
                    return LocalizationManager.GetLocalizedString("Instrument_FILE_NOT_EXIST");

                case InstrumentError.FileError:
                    return LocalizationManager.GetLocalizedString("Instrument_FILE_ERROR");

                case InstrumentError.ProgramError:
                    return LocalizationManager.GetLocalizedString("Instrument_PROGRAM_ERROR");

                case InstrumentError.ThermalBlockError:
                    return LocalizationManager.GetLocalizedString("Instrument_THERMAL_BLOCK_ERROR");

                case InstrumentError.LabReportError:
                    return LocalizationManager.GetLocalizedString("Instrument_LAB_REPORT_ERROR");

                case InstrumentError.LibraryError:
                    return LocalizationManager.GetLocalizedString("Instrument_LIBRARY_ERROR");

                case InstrumentError.ThermalBlockNotFound:
                    return LocalizationManager.GetLocalizedString("Instrument_THERMAL_BLOCK_NOT_FOUND");

                case InstrumentError.EEPromReadFail:
                    return LocalizationManager.GetLocalizedString("Instrument_EEPROM_READ_FAIL");

                case InstrumentError.ProgramRunning:
                    return LocalizationManager.GetLocalizedString("Instrument_PROGRAM_RUNNING");

                case InstrumentError.ThermalBlockNotAttach:
                    return LocalizationManager.GetLocalizedString("Instrument_THERMAL_BLOCK_NOT_ATTACH");

                case InstrumentError.ThermalBlockHotPlug:
                    return LocalizationManager.GetLocalizedString("Instrument_THERMAL_BLOCK_HOT_PLUG");

                case InstrumentError.StepTimedOut:
                    return LocalizationManager.GetLocalizedString("Instrument_STEP_TIMED_OUT");

                // Members from here on are named in upper case with underscores, while their keys
                // keep the same "Instrument_" prefix as the earlier members.
                case InstrumentError.HARD_REBOOT_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_HARD_REBOOT_ERROR");

                // All six FPGA-related members drop the trailing _Error or _ERROR from their keys.
                // For example, MAIN_FPGA_GOLDEN_ERROR maps to Instrument_MAIN_FPGA_GOLDEN, and
                // ACQ_FPGA_Error maps to Instrument_ACQ_FPGA.
                case InstrumentError.Main_FPGA_Error:
                    return LocalizationManager.GetLocalizedString("Instrument_MAIN_FPGA");

                case InstrumentError.ACQ_FPGA_Error:
                    return LocalizationManager.GetLocalizedString("Instrument_ACQ_FPGA");

                case InstrumentError.MAIN_ACQ_FPGA_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_MAIN_ACQ_FPGA");

                case InstrumentError.MAIN_FPGA_GOLDEN_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_MAIN_FPGA_GOLDEN");

                case InstrumentError.ACQ_FPGA_GOLDEN_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_ACQ_FPGA_GOLDEN");

                case InstrumentError.MAIN_ACQ_GOLDEN_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_MAIN_ACQ_GOLDEN");

                case InstrumentError.SCAN_UNIT_NOT_READY:
                    return LocalizationManager.GetLocalizedString("Instrument_SCAN_UNIT_NOT_READY");

                // The two watchdog members and VOLTAGE_REGULATOR_ERR also drop their _ERR suffix
                // in the key. For example, SMC_WATCHDOG_TIMEOUT_ERR maps to
                // Instrument_SMC_WATCHDOG_TIMEOUT.
                case InstrumentError.SMC_WATCHDOG_TIMEOUT_ERR:
                    return LocalizationManager.GetLocalizedString("Instrument_SMC_WATCHDOG_TIMEOUT");

                case InstrumentError.LED_WATCHDOG_TIMEOUT_ERR:
                    return LocalizationManager.GetLocalizedString("Instrument_LED_WATCHDOG_TIMEOUT");

                case InstrumentError.VOLTAGE_REGULATOR_ERR:
                    return LocalizationManager.GetLocalizedString("Instrument_VOLTAGE_REGULATOR");

                case InstrumentError.PELTIER_OVER_CURR:
                    return LocalizationManager.GetLocalizedString("Instrument_PELTIER_OVER_CURR");

                case InstrumentError.PELTIER_OVER_TEMP:
                    return LocalizationManager.GetLocalizedString("Instrument_PELTIER_OVER_TEMP");

                case InstrumentError.HOTTOP_OVER_CURR:
                    return LocalizationManager.GetLocalizedString("Instrument_HOTTOP_OVER_CURR");

                case InstrumentError.HOTTOP_OVER_TEMP:
                    return LocalizationManager.GetLocalizedString("Instrument_HOTTOP_OVER_TEMP");

                case InstrumentError.CRITICAL_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_CRITICAL_ERROR");

                case InstrumentError.DOOR_OPEN_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_DOOR_OPEN_ERROR");

                case InstrumentError.DIGPOT_SET_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_DIGPOT_SET_ERROR");

                case InstrumentError.TEMP_UPDATE_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_TEMP_UPDATE_ERROR");

                case InstrumentError.CARTRIDGE_POSITION_NOT_CALIBRATE:
                    return LocalizationManager.GetLocalizedString("Instrument_CARTRIDGE_POSITION_NOT_CALIBRATE");

                case InstrumentError.CARTRIDGE_TEOFFSET_NOT_CALIBRATE:
                    return LocalizationManager.GetLocalizedString("Instrument_CARTRIDGE_TEOFFSET_NOT_CALIBRATE");

                case InstrumentError.CARTRIDGE_VERSION_NOT_COMPATIBLE:
                    return LocalizationManager.GetLocalizedString("Instrument_CARTRIDGE_VERSION_NOT_COMPATIBLE");

                // This member keeps its whole name in its key. The two other long *_PLEASE_REFER_*
                // members below are shortened instead.
                case InstrumentError.DIAGNOSTIC_ERROR_PLEASE_REFER_DIAGNOSTIC_REPORT:
                    return LocalizationManager.GetLocalizedString("Instrument_DIAGNOSTIC_ERROR_PLEASE_REFER_DIAGNOSTIC_REPORT");

                case InstrumentError.INSUFFICIENT_HARD_DISK_SPACE:
                    return LocalizationManager.GetLocalizedString("Instrument_INSUFFICIENT_HARD_DISK_SPACE");

                // The key is shortened to Instrument_CARTRIDGE_NOT_CALIBRATE. Searching the
                // resources for the full member name will not find it; the same applies to
                // OBSERVATION_TEST_ERROR_PLEASE_REFER_DIAGNOSTIC_REPORT further down.
                case InstrumentError.CARTRIDGE_NOT_CALIBRATE_PLEASE_REFER_CARTRIDGE_INFO_PAGE:
                    return LocalizationManager.GetLocalizedString("Instrument_CARTRIDGE_NOT_CALIBRATE");

                case InstrumentError.MOTOR_UPGRADE_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_MOTOR_UPGRADE_FAILURE");

                case InstrumentError.MAIN_TOP_FPGA_UPGRADE_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_MAIN_TOP_FPGA_UPGRADE_FAILURE");

                case InstrumentError.ACQ_TOP_FPGA_UPGRADE_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ACQ_TOP_FPGA_UPGRADE_FAILURE");

                case InstrumentError.FIRMWARE_UPGRADE_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_FIRMWARE_UPGRADE_FAILURE");

                case InstrumentError.OBSERVATION_TEST_ERROR_PLEASE_REFER_DIAGNOSTIC_REPORT:
                    return LocalizationManager.GetLocalizedString("Instrument_OBSERVATION_TEST_ERROR");

                case InstrumentError.INIT_MOTOR_CAL_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_INIT_MOTOR_CAL_FAIL");

                // BLOCK_CONTAMINATION_FAILURE here and ST_BLOCK_CONTAMINATION_FAILURE further down
                // are separate members with separate keys. Changing the text for one leaves the
                // other untouched.
                case InstrumentError.BLOCK_CONTAMINATION_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_BLOCK_CONTAMINATION_FAILURE");

                // The six Peltier, hot top and heat sink members use abbreviated keys: OutOfRange
                // becomes OOR and NAN stays NAN. For example, HeatSinkOutOfRange maps to
                // Instrument_HEATSINK_OOR and HotTopNAN maps to Instrument_HOTTOP_NAN.
                case InstrumentError.PeltierOutOfRange:
                    return LocalizationManager.GetLocalizedString("Instrument_PELTIER_OOR");

                case InstrumentError.PeltierNAN:
                    return LocalizationManager.GetLocalizedString("Instrument_PELTIER_NAN");

                case InstrumentError.HotTopOutOfRange:
                    return LocalizationManager.GetLocalizedString("Instrument_HOTTOP_OOR");

                case InstrumentError.HotTopNAN:
                    return LocalizationManager.GetLocalizedString("Instrument_HOTTOP_NAN");

                case InstrumentError.HeatSinkOutOfRange:
                    return LocalizationManager.GetLocalizedString("Instrument_HEATSINK_OOR");

                case InstrumentError.HeatSinkNAN:
                    return LocalizationManager.GetLocalizedString("Instrument_HEATSINK_NAN");

                // These two hot top members spell their words out in the key, with underscores
                // between them: HotTopRampSlow maps to Instrument_HOTTOP_RAMP_SLOW.
                case InstrumentError.HotTopRampSlow:
                    return LocalizationManager.GetLocalizedString("Instrument_HOTTOP_RAMP_SLOW");

                case InstrumentError.HotTopInaccurate:
                    return LocalizationManager.GetLocalizedString("Instrument_HOTTOP_INACCURATE");

                case InstrumentError.DiagnosticNotExecuted:
                    return LocalizationManager.GetLocalizedString("Instrument_DIAG_NOT_EXECUTED");

                // StepTemperatureOutOfRange is looked up under Instrument_STEP_TEMP_INACCURATE, a
                // key whose wording differs from the member name.
                case InstrumentError.StepTemperatureOutOfRange:
                    return LocalizationManager.GetLocalizedString("Instrument_STEP_TEMP_INACCURATE");

                // The SCANAPPS members copy their names into the keys character for character.
                // Renaming only the member or only the resource key would break the match.
                case InstrumentError.SCANAPPS_SYSTEM_INIT_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SYSTEM_INIT_FAIL");

                case InstrumentError.SCANAPPS_SYSTEM_THREAD_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SYSTEM_THREAD_FAIL");

                case InstrumentError.SCANAPPS_SYSTEM_MOTOR_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SYSTEM_MOTOR_FAIL");

                case InstrumentError.SCANAPPS_SCAN_INTERNAL_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SCAN_INTERNAL_ERROR");

                case InstrumentError.SCANAPPS_SCAN_ADC_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SCAN_ADC_FAIL");

                case InstrumentError.SCANAPPS_SCAN_SYSTEM_HALT:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SCAN_SYSTEM_HALT");

                case InstrumentError.SCANAPPS_SCAN_MOTOR_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SCAN_MOTOR_FAIL");

                case InstrumentError.SCANAPPS_SCAN_MOTOR_ABORT:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SCAN_MOTOR_ABORT");

                case InstrumentError.SCANAPPS_SCAN_CARTRIGE_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_SCAN_CARTRIGE_FAIL");

                case InstrumentError.SCANAPPS_MOTOR_INTERNAL_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_MOTOR_INTERNAL_ERROR");

                case InstrumentError.SCANAPPS_MOTOR_REINIT_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_MOTOR_REINIT_FAIL");

                case InstrumentError.SCANAPPS_ALGO_ITNERNAL_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_ALGO_ITNERNAL_ERROR");

                case InstrumentError.SCANAPPS_ALGO_FAULTY:
                    return LocalizationManager.GetLocalizedString("Instrument_SCANAPPS_ALGO_FAULTY");

                // These two usage-limit members are distinct from ST_THERMAL_OVER_USAGE_TIME and
                // ST_MOTOR_OVER_USAGE_LIMIT further down, and each has its own key.
                case InstrumentError.THERMAL_BLOCK_USAGE_EXCEED_LIMIT:
                    return LocalizationManager.GetLocalizedString("Instrument_THERMAL_BLOCK_USAGE_EXCEED_LIMIT");

                case InstrumentError.MOTION_USAGE_EXCEED_LIMIT:
                    return LocalizationManager.GetLocalizedString("Instrument_MOTION_USAGE_EXCEED_LIMIT");

                // Each ST_ member from here to the end of the switch maps to "Instrument_" plus
                // its exact member name, with no abbreviation.
                case InstrumentError.ST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_FAIL");

                case InstrumentError.ST_TIMEOUT:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_TIMEOUT");

                case InstrumentError.ST_OUT_OF_RANGE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OUT_OF_RANGE");

                case InstrumentError.ST_USER_SKIPPED:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_USER_SKIPPED");

                case InstrumentError.ST_USER_ABORTED:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_USER_ABORTED");

                case InstrumentError.ST_SMC_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_SMC_TEST_FAIL");

                case InstrumentError.ST_SMC_ISA_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_SMC_ISA_TEST_FAIL");

                case InstrumentError.ST_SMC_SPI_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_SMC_SPI_TEST_FAIL");

                case InstrumentError.ST_DDR3_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_DDR3_TEST_FAIL");

                case InstrumentError.ST_THERMAL_EEPROM_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_EEPROM_TEST_FAIL");

                case InstrumentError.ST_MCB_UART_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MCB_UART_TEST_FAIL");

                case InstrumentError.ST_SPI_ADC_CTRL_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_SPI_ADC_CTRL_TEST_FAIL");

                case InstrumentError.ST_HOME_SENSOR_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_HOME_SENSOR_TEST_FAIL");

                case InstrumentError.ST_LIMIT_SENSOR_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_LIMIT_SENSOR_TEST_FAIL");

                // ST_HS_ZERO and ST_HS_ONE are separate members with separate keys. The words ZERO
                // and ONE are only part of the names; no numeric value is taken from them.
                case InstrumentError.ST_HS_ZERO:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_HS_ZERO");

                case InstrumentError.ST_HS_ONE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_HS_ONE");

                case InstrumentError.ST_LED_CONN_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_LED_CONN_TEST_FAIL");

                case InstrumentError.ST_ADC_CONN_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_ADC_CONN_TEST_FAIL");

                case InstrumentError.ST_TEMP_CONN_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_TEMP_CONN_TEST_FAIL");

                case InstrumentError.ST_EEPROM_CONN_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_EEPROM_CONN_TEST_FAIL");

                case InstrumentError.ST_SN_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_SN_TEST_FAIL");

                case InstrumentError.ST_TYPE_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_TYPE_TEST_FAIL");

                case InstrumentError.ST_ADC_FUNC_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_ADC_FUNC_TEST_FAIL");

                case InstrumentError.ST_LED_FUNC_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_LED_FUNC_TEST_FAIL");

                case InstrumentError.ST_PHOTO_FUNC_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_PHOTO_FUNC_TEST_FAIL");

                case InstrumentError.ST_TEMP_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_TEMP_TEST_FAIL");

                case InstrumentError.ST_OPTIC_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_FAILURE");

                case InstrumentError.ST_OPTIC_READ_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_READ_FAIL");

                case InstrumentError.ST_OPTIC_WRITE_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_WRITE_FAIL");

                case InstrumentError.ST_OPTIC_READ_ADC_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_READ_ADC_FAIL");

                case InstrumentError.ST_OPTIC_RESET_LED_ERR_FLAG_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_RESET_LED_ERR_FLAG_FAIL");

                case InstrumentError.ST_OPTIC_READ_LED_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_READ_LED_FAIL");

                case InstrumentError.ST_OPTIC_READ_TEMP_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_READ_TEMP_FAIL");

                case InstrumentError.ST_OPTIC_ADC_SHORT_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_ADC_SHORT_FAIL");

                case InstrumentError.ST_OPTIC_ADC_MVDD_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_ADC_MVDD_FAIL");

                case InstrumentError.ST_OPTIC_CONFIG_LED_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_CONFIG_LED_FAIL");

                case InstrumentError.ST_OPTIC_LED_OPEN_CIRCUIT:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_LED_OPEN_CIRCUIT");

                case InstrumentError.ST_OPTIC_LED_SHORT_ON:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_LED_SHORT_ON");

                case InstrumentError.ST_OPTIC_LED_SHORT_OFF:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_LED_SHORT_OFF");

                case InstrumentError.ST_OPTIC_LED_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_LED_FAIL");

                case InstrumentError.ST_OPTIC_TEMPSEN_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_OPTIC_TEMPSEN_FAIL");

                case InstrumentError.ST_THERMISTER_ADC_SHORT:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMISTER_ADC_SHORT");

                case InstrumentError.ST_THERMISTER_ADC_OPEN:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMISTER_ADC_OPEN");

                case InstrumentError.ST_THERMAL_OVER_USAGE_TIME:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_OVER_USAGE_TIME");

                case InstrumentError.ST_MOTOR_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTOR_FAILURE");

                case InstrumentError.ST_MOTOR_HOMING_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTOR_HOMING_FAIL");

                case InstrumentError.ST_MOTION_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTION_FAILURE");

                case InstrumentError.ST_MOTION_RAMPUP_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTION_RAMPUP_FAILURE");

                case InstrumentError.ST_MOTION_CONSTANT_SPEED_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTION_CONSTANT_SPEED_FAILURE");

                case InstrumentError.ST_MOTION_RAMPUP_TIMEOUT:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTION_RAMPUP_TIMEOUT");

                case InstrumentError.ST_MOTION_RAMPDOWN_TIMEOUT:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTION_RAMPDOWN_TIMEOUT");

                case InstrumentError.ST_MOTION_RAMPDOWN_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTION_RAMPDOWN_FAILURE");

                case InstrumentError.ST_SCAN_POINT_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_SCAN_POINT_FAILURE");

                case InstrumentError.ST_MOTOR_NOISE_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTOR_NOISE_FAILURE");

                case InstrumentError.ST_BLOCK_CONTAMINATION_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_BLOCK_CONTAMINATION_FAILURE");

                case InstrumentError.ST_MSG_Q_FAILURE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MSG_Q_FAILURE");

                case InstrumentError.ST_FILE_NO_EXIST:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_FILE_NO_EXIST");

                case InstrumentError.ST_RAW_DATA_CORRUPTED:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_RAW_DATA_CORRUPTED");

                case InstrumentError.ST_INDEXING_ERROR:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_INDEXING_ERROR");

                case InstrumentError.ST_UNABLE_TO_DETECT_WELL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_UNABLE_TO_DETECT_WELL");

                case InstrumentError.ST_THERMISTOR_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMISTOR_TEST_FAIL");

                case InstrumentError.ST_RAMPRATE_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_RAMPRATE_TEST_FAIL");

                case InstrumentError.ST_TB_CTRL_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_TB_CTRL_TEST_FAIL");

                case InstrumentError.ST_TNU_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_TNU_TEST_FAIL");

                case InstrumentError.ST_HOT_TOP_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_HOT_TOP_TEST_FAIL");

                case InstrumentError.ST_HEAT_SINK_TEMP_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_HEAT_SINK_TEMP_TEST_FAIL");

                case InstrumentError.ST_HEAT_SINK_FAN_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_HEAT_SINK_FAN_TEST_FAIL");

                case InstrumentError.ST_CPU_TEMP_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_CPU_TEMP_TEST_FAIL");

                case InstrumentError.ST_TB_USAGE_TEST_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_TB_USAGE_TEST_FAIL");

                case InstrumentError.ST_INVALID_RESULT:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_INVALID_RESULT");

                case InstrumentError.ST_THERMAL_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_FAIL");

                case InstrumentError.ST_THERMAL_RAMP_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_RAMP_FAIL");

                case InstrumentError.ST_THERMAL_PROG_RUNNING:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_PROG_RUNNING");

                case InstrumentError.ST_THERMISTER_LOWERRANGE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMISTER_LOWERRANGE");

                case InstrumentError.ST_THERMISTER_UPPERRANGE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMISTER_UPPERRANGE");

                case InstrumentError.ST_THERMAL_TNU_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_TNU_FAIL");

                case InstrumentError.ST_THERMAL_HOT_TOP_OUTOFSPEC:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_HOT_TOP_OUTOFSPEC");

                case InstrumentError.ST_THERMAL_HOT_TOP_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_HOT_TOP_FAIL");

                case InstrumentError.ST_THERMAL_HEAT_SINK_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_HEAT_SINK_FAIL");

                case InstrumentError.ST_THERMAL_FAN_CHECK_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_FAN_CHECK_FAIL");

                case InstrumentError.ST_THERMAL_BLKTEMP_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_BLKTEMP_FAIL");

                // The digits in these three names are part of the member names and keys only.
                // Nothing here reads or compares them as numbers.
                case InstrumentError.ST_THERMAL_BLKTEMP95_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_BLKTEMP95_FAIL");

                case InstrumentError.ST_THERMAL_BLKTEMP60_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_BLKTEMP60_FAIL");

                case InstrumentError.ST_THERMAL_BLKTEMP72_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_BLKTEMP72_FAIL");

                case InstrumentError.ST_THERMAL_CPU_OVERTEMP:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_CPU_OVERTEMP");

                case InstrumentError.ST_THERMAL_NO_LOGCYCLER_FOUND:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_THERMAL_NO_LOGCYCLER_FOUND");

                case InstrumentError.ST_NOT_RUN:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_NOT_RUN");

                case InstrumentError.ST_NO_CARTRIDGE:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_NO_CARTRIDGE");

                case InstrumentError.ST_MOTOR_COUNT_READ_FAIL:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTOR_COUNT_READ_FAIL");

                case InstrumentError.ST_MOTOR_OVER_USAGE_LIMIT:
                    return LocalizationManager.GetLocalizedString("Instrument_ST_MOTOR_OVER_USAGE_LIMIT");

                // This explicit case returns the localized text without formatting. A "{0}"
                // placeholder in that resource would therefore appear literally for Undefined but
                // be filled in by the default branch below.
                case InstrumentError.Undefined:
                    return LocalizationManager.GetLocalizedString("Instrument_UNDEFINED");

                // Reached for members that have no case and for numeric values that name no
                // member, such as the value Enum.Parse yields for "999". The enum's ToString
                // output fills {0}: the member name, or the bare number when no member has that
                // value. If the localized text has no placeholder, it is returned unchanged, so
                // the code does not show up.
                default:
                    return string.Format(LocalizationManager.GetLocalizedString("Instrument_UNDEFINED"), errorCode);
            }
        }

        /// <summary>
        /// Converts a string code, such as an ErrorList.ErrorCode, into display text by parsing it
        /// into InstrumentError and delegating to GetDescription. For example, "FileError" parses
        /// to InstrumentError.FileError, which looks up Instrument_FILE_ERROR. Nothing here catches
        /// exceptions, so a parse failure propagates to the caller.
        /// </summary>
        public static string GetFormatedErrorDescription(string errorCode)
        {
            // Enum.Parse here is case-sensitive. It accepts member names and numeric strings; a
            // number that matches no member still parses and reaches the default branch.
            // Comma-separated names are OR-ed together, and the result hits a case only if it
            // equals a single member's value. An unknown name, or an empty or blank string, throws
            // ArgumentException; null throws ArgumentNullException.
            InstrumentError inerr = (InstrumentError)Enum.Parse(typeof(InstrumentError), errorCode);
            return GetDescription(inerr);
        }

        
        #endregion

        /// <summary>
        /// Builds a numbered list of error descriptions, one entry per ErrorList item in collection
        /// order, starting at 1 with a newline between entries and none after the last. An empty
        /// collection yields string.Empty. A null collection throws NullReferenceException in the
        /// foreach. A single unparseable ErrorCode throws out of the loop, so no partial message is
        /// returned.
        /// </summary>
        public static string GetFormatedInstrumentError(Collection<ErrorList> errorList)
        {
            // Starts empty, so an empty collection returns an empty string and never null. Each +=
            // creates a new string holding the text so far.
            string msg = string.Empty;
            // One-based counter for the entry numbers. It also drives the newline decision below,
            // so it must start at 1 for that comparison to hold.
            int index = 1;
            foreach (ErrorList errList in errorList)
            {
                // index++ yields this entry's number and leaves index one ahead. After appending
                // entry k, index equals k+1. The int is concatenated with ") ", giving text such
                // as "1) ".
                msg += index++ + ") " + GetFormatedErrorDescription(errList.ErrorCode);
                // Adds a newline unless this was the last entry. With Count 3: after entry 1,
                // index is 2 < 4, so a newline is added; after entry 2, index is 3 < 4, so a
                // newline is added; after entry 3, index is 4, so none.
                if (index < errorList.Count + 1)
                {
                    msg += Environment.NewLine;
                }
            }

            return msg;
        }

        /// <summary>
        /// Builds a numbered warning list, optionally led by a calibration-failure line.
        /// initialIndex lets numbering continue from a chosen value, for example 4 after three
        /// earlier entries. This method adds no separator before its first entry. Example: flag
        /// true, initialIndex 1, two warnings gives "1) calibration text", "2) first warning" and
        /// "3) second warning" on three lines.
        /// </summary>
        public static string GetFormatedHCPWarnings(bool isCalibrationFailed, Collection<WarningList> warningList, int initialIndex = 1)
        {
            // Built even when the flag is false. warningList.Count is read here regardless of the
            // flag, so warningList must be non-null on every call. The newline is added only when
            // warnings follow, so a lone calibration line has no trailing newline.
            string CalFailedStr = string.Format("{0}) {1}{2}", initialIndex,
                                LocalizationManager.GetLocalizedString("HCP_CalibrationFailed"),
                                (warningList.Count > 0) ? Environment.NewLine : string.Empty);
            // When the flag is false, the calibration line is left out entirely and the first
            // warning takes number initialIndex itself.
            string msg = isCalibrationFailed ? CalFailedStr : string.Empty; 
            // need to increment, since first index will be for CalFailure
            int count = isCalibrationFailed ? ++initialIndex : initialIndex; 
            // count_ holds the warning count read once before the loop. The loop index i is used
            // for the newline test, while count supplies the printed numbers.
            for (int i = 0, count_ = warningList.Count; i < count_; i++)
            {
                // count++ prints the current number and advances it. With initialIndex 1 and the
                // flag set, count starts at 2, so the warnings are numbered 2, 3, and so on.
                msg += count++ + ") " + GetFormatedWarningDescription(warningList[i].ID);
                // Adds a newline after every warning but the last. For two warnings (count_ 2),
                // only i = 0 adds one. No newline is added after the final entry.
                if (i < count_ - 1)
                {
                    msg += Environment.NewLine;
                }
            }

            return msg;
        }

        /// <summary>
        /// Builds the key by prefixing the warning ID with "HCPWarning_", with no switch or enum
        /// check. Any ID string is looked up as given: ID "12" becomes key "HCPWarning_12". A null
        /// ID concatenates as an empty string, giving the key "HCPWarning_" alone.
        /// </summary>
        private static string GetFormatedWarningDescription(string errorCode)
        {
            return LocalizationManager.GetLocalizedString("HCPWarning_" + errorCode);
        }
    }
}
