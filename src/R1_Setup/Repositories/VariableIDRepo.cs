/*
 * Holds the integer IDs for screens and their setting items, plus three lookups over them. The IDs
 * are grouped by value. A screen ID ends in 00 (10100, 10200, 10300, …), and most items on that
 * screen count up from it. The fishing systems span two pages, at 10500 and 15500.
 * GetFromJiggingID and GetFromFishingSystemID turn small codes into fishing-system and jig item
 * IDs, and return 0 when a code has no mapping. GetTooltipKey turns an ID into a resource key
 * string, or null. Nothing here holds state: every member is a constant or a static function of
 * its argument alone.
 */
namespace R1_Setup.Repositories;

/// <summary>
/// All members are const or static, so callers reach them through the type name. A const value is
/// copied into each place that uses it at compile time, so the numbers, not the names, are what
/// gets compared at run time.
/// </summary>
internal class VariableIDRepo
{
    /// <summary>
    /// Main-screen block 101xx. The screen is 10100 and its general items are 10101-10105. The
    /// sub-ranges 10111-10115, 10121-10122, 10131-10137 and 10141 hold the mackerel, mackerel-belt,
    /// squid and line-haul values inside the same block.
    /// </summary>
    public const int mainScreenID = 10100;
    /// <summary>
    /// 10110 sits inside the main-screen block, between the general items and the mackerel
    /// sub-range, and GetTooltipKey gives it a key of its own.
    /// </summary>
    public const int PseudobottomID = 10110;

    public const int fishSensitivityID = 10101;
    /// <summary>
    /// The tooltip keys for 10102-10105 are ToolTipHaulPower, ToolTipJigPower, ToolTipJigLength and
    /// ToolTipBaseLength, not keys built from these constant names, so a key can't be derived from
    /// a name.
    /// </summary>
    public const int powerPercentID = 10102;
    public const int jiggingPowerID = 10103;
    public const int jiggingLengthID = 10104;
    public const int bottomMarginID = 10105;

    public const int mackerelAccelerationID = 10111;
    public const int mackerelUpStopTimeID = 10112;
    public const int mackerelDownStopTimeID = 10113;
    public const int mackerelUpSpeedMaxID = 10114;
    public const int mackerelDownSpeedMaxID = 10115;

    public const int mackerelBeltLengthID = 10121;
    public const int mackerelBeltSpeedID = 10122;

    public const int squidElevationID = 10131;
    public const int squidAccelerationID = 10132;
    public const int squidHaulingTimeID = 10133;
    public const int squidHaulingStopTimeID = 10134;
    public const int squidUpStopTimeID = 10135;
    public const int squidDownStopTimeID = 10136;
    public const int squidUpSpeedMaxID = 10137;
    public const int lineHaulUpSpeedMaxID = 10141;

    /// <summary>
    /// Settings block 102xx. 10231 and 10232 are screen IDs placed inside this block rather than at
    /// a 00 value of their own.
    /// </summary>
    public const int settingsScreenID = 10200;
    public const int bottomCheckIntervalID = 10201;
    public const int jiggingStopTimeUpID = 10202;
    public const int jiggingStopTimeDownID = 10203;
    public const int stepJiggingID = 10204;
    public const int stepNumberID = 10205;
    public const int mudBottomSystemID = 10206;
    public const int bottomSensitivityID = 10207;
    public const int driftSystemID = 10208;
    public const int currentDriftSystemID = 10209;
    /// <summary>
    /// These three values are numbered 10291-10293, after the other 102xx items, though they are
    /// declared beside the drift switches; declaration order has no effect on any value.
    /// </summary>
    public const int driftSystemTimeID = 10291;
    public const int driftSystemDistanceID = 10292;
    public const int driftSystemPercentID = 10293;
    public const int brakeID = 10210;
    public const int squidSettingsScreenID = 10231;
    public const int mackerelBeltSettingsScreenID = 10232;

    /// <summary>
    /// Maintenance block 103xx. 10313 is numbered apart from 10303 but is declared next to it.
    /// </summary>
    public const int maintenanceScreenID = 10300;
    public const int slackUpID = 10301;
    public const int slackDownID = 10302;
    public const int bottomSensitivitySlackID = 10303;
    public const int bottomSensitivitySpeedID = 10313;
    public const int downSpeedMaxID = 10304;
    public const int upSpeedMaxID = 10305;
    public const int stopAtZeroID = 10306;
    public const int lineLengthID = 10307;
    public const int lineDiameterID = 10308;
    public const int resetID = 10309;
    public const int poweredStartID = 10310;
    public const int sinkerWeightID = 10311;
    /// <summary>
    /// This value is 10705, in the service-screen range and equal to armPresentID. Any comparison
    /// treats the two names alike, and both get the ToolTipArmPresent key.
    /// </summary>
    public const int slackArmID = 10705;

    /// <summary>
    /// Jig block 104xx. The custom jigs 10406-10409 and DNGJigID are the only results
    /// GetFromFishingSystemID can return besides 0.
    /// </summary>
    public const int jigScreenID = 10400;
    public const int DNGJigID = 10401;
    public const int jiggingDownSpeedControlID = 10402;
    public const int jiggingDownSpeedID = 10403;
    public const int decelerationDistanceID = 10404;
    public const int tangleCounterID = 10405;
    public const int customJig1ID = 10406;
    public const int customJig2ID = 10407;
    public const int customJig3ID = 10408;
    public const int customJig4ID = 10409;

    /// <summary>
    /// The fishing systems span two pages: page 1 is 10500 with items 10501-10510, and page 2 is
    /// 15500 with items 15501-15510. GetFromJiggingID draws its results from both pages.
    /// </summary>
    public const int fishingSystemsPage1ID = 10500;
    public const int DNGFishingSystemID = 10501;
    public const int baitFishingSystemID = 10502;
    public const int pollockFishingSystemID = 10503;
    public const int stepFishingSystemID = 10504;
    public const int squidFishingSystemID = 10505;
    public const int mackerelFishingSystemID = 10506;
    public const int norwayFishingSystemID = 10507;
    public const int faroeFishingSystemID = 10508;
    public const int brakeFishingSystemID = 10509;
    public const int lineHaulFishingSystemID = 10510;
    public const int fishingSystemsPage2FishingSystemID = 15500;
    public const int mackerelScotlandFishingSystemID = 15501;
    public const int mackerelBeltFishingSystemID = 15502;
    public const int searchFishingSystemID = 15503;
    public const int searchDownFishingSystemID = 15504;
    public const int searchUpFishingSystemID = 15505;
    public const int customFishingSystem1ID = 15506;
    public const int customFishingSystem2ID = 15507;
    public const int customFishingSystem3ID = 15508;
    public const int customFishingSystem4ID = 15509;
    public const int customFishingSystem5ID = 15510;

    /// <summary>
    /// Extra-settings block 106xx, items 10601-10609.
    /// </summary>
    public const int extraSettingsScreenID = 10600;
    public const int languageID = 10601;
    public const int backlightID = 10602;
    public const int buzzerID = 10603;
    public const int buzzWhenHaulingID = 10604;
    public const int autoDownTimeID = 10605;
    public const int powerFactorID = 10606;
    public const int unitSystemID = 10607;
    public const int pinStatusID = 10608;
    public const int simpleModeID = 10609;

    /// <summary>
    /// Service block 107xx. 10705 here is the same number as slackArmID above.
    /// </summary>
    public const int serviceScreenID = 10700;
    public const int factoryResetID = 10701;
    public const int currentOffsetID = 10702;
    public const int powerDividerID = 10703;
    public const int powerCalculationDelayID = 10704;
    public const int armPresentID = 10705;

    /// <summary>
    /// The comm overview (11100) and comm settings (12100) are separate screens in different
    /// thousands, each with its own items.
    /// </summary>
    public const int commOverviewScreenID = 11100;
    public const int commOverviewMachineID = 11101;
    public const int commSettingsScreenID = 12100;
    public const int commModeID = 12101;
    public const int RsIdID = 12102;
    public const int buzzerTypeID = 12103;
    public const int alwaysAtLeastOneJiggingID = 12104;

    public const int wifiScreenID = 13000;
    public const int wifiAPID = 13001;
    public const int wifiID = 13002;
    public const int wifiScanID = 13003;

    /// <summary>
    /// The GPS and info screens have only their screen ID here, with no item IDs.
    /// </summary>
    public const int gpsScreenID = 13800;

    public const int infoScreenID = 13900;

    public const int tuningScreenID = 14000;

    /// <summary>
    /// Tuning items 14001-14005 belong to tuningScreenID (14000).
    /// </summary>
    public const int machineID10ID = 14001;
    public const int machineID1ID = 14002;
    public const int pwmID = 14003;
    public const int admsID = 14004;
    public const int autoTuneID = 14005;

    /// <summary>
    /// Serial block 19900, items 19901-19905.
    /// </summary>
    public const int serialScreenID = 19900;
    public const int serial1ID = 19901;
    public const int serial2ID = 19902;
    public const int serial3ID = 19903;
    public const int serial4ID = 19904;
    public const int serial5ID = 19905;

    /// <summary>
    /// Maps a small code to a fishing-system item ID on either page. For example, 1 gives 10501, 4
    /// gives mackerelBeltFishingSystemID (15502), and 12 gives searchFishingSystemID (15503). Codes
    /// 5 and 11, zero, negatives and anything above 14 fall to the discard arm and return 0. No
    /// declared constant equals 0, so a caller can test for 0 to detect that no mapping exists.
    /// </summary>
    public static int GetFromJiggingID(int id)
    {
        // Codes 6-10 map in order onto customFishingSystem1ID-5ID, so code n gives 15500 + n there
        // (7 gives 15507). Codes 12-14 give 15503-15505.
        return id switch
        {
            1 => DNGFishingSystemID,
            2 => stepFishingSystemID,
            3 => squidFishingSystemID,
            4 => mackerelBeltFishingSystemID,
            6 => customFishingSystem1ID,
            7 => customFishingSystem2ID,
            8 => customFishingSystem3ID,
            9 => customFishingSystem4ID,
            10 => customFishingSystem5ID,
            12 => searchFishingSystemID,
            13 => searchDownFishingSystemID,
            14 => searchUpFishingSystemID,
            _ => 0,
        };
    }

    /// <summary>
    /// Maps a code to a jig item ID. 1 gives DNGJigID (10401), and 16-19 give customJig1ID-4ID, so
    /// code n gives 10390 + n in that run (18 gives 10408). Every other code, including 2-15,
    /// returns 0.
    /// </summary>
    public static int GetFromFishingSystemID(int id)
    {
        // Adding a code means adding an arm above the discard pattern. Any code without an arm
        // keeps returning 0, which callers see as no mapping.
        return id switch
        {
            1 => DNGJigID,
            16 => customJig1ID,
            17 => customJig2ID,
            18 => customJig3ID,
            19 => customJig4ID,
            _ => 0,
        };
    }

    /// <summary>
    /// Returns a resource key name such as "My.Strings.ToolTipWifi", not the displayed text, and
    /// null when the ID has no arm. Among the declared constants, jigScreenID (10400) has no arm,
    /// so it yields null like an unknown number. The nullable string? return type makes callers
    /// handle that case.
    /// </summary>
    public static string? GetTooltipKey(int id)
    {
        // The arms test literal numbers, not the constants above. If a constant's value changes,
        // its tooltip stays on the old number unless the arm changes too. Arm order does not
        // matter, because every pattern is a distinct constant. The compiler rejects a second arm
        // for a number already handled, so a separate arm for slackArmID (10705) would not build.
        return id switch
        {
            10100 => "My.Strings.ToolTipMainScreen",
            10110 => "My.Strings.ToolTipPseudobottom",
            10101 => "My.Strings.ToolTipFishSensitivity",
            10102 => "My.Strings.ToolTipHaulPower",
            10103 => "My.Strings.ToolTipJigPower",
            10104 => "My.Strings.ToolTipJigLength",
            10105 => "My.Strings.ToolTipBaseLength",
            10111 => "My.Strings.ToolTipMackerelAcceleration",
            10112 => "My.Strings.ToolTipMackerelUpStopTime",
            10113 => "My.Strings.ToolTipMackerelDownStopTime",
            10114 => "My.Strings.ToolTipMackerelUpSpeedMax",
            10115 => "My.Strings.ToolTipMackerelDownSpeedMax",
            10121 => "My.Strings.ToolTipMackerelBeltLength",
            10122 => "My.Strings.ToolTipMackerelBeltSpeed",
            10131 => "My.Strings.ToolTipSquidElevation",
            10132 => "My.Strings.ToolTipSquidAcceleration",
            10133 => "My.Strings.ToolTipSquidHaulingTime",
            10134 => "My.Strings.ToolTipSquidHaulingStopTime",
            10135 => "My.Strings.ToolTipSquidUpStopTime",
            10136 => "My.Strings.ToolTipSquidDownStopTime",
            10137 => "My.Strings.ToolTipSquidUpSpeedMax",
            10141 => "My.Strings.ToolTipLineHaulUpSpeedMax",
            10200 => "My.Strings.ToolTipSettingsScreen",
            10201 => "My.Strings.ToolTipBottomCheckInterval",
            10202 => "My.Strings.ToolTipJiggingStopTimeUp",
            10203 => "My.Strings.ToolTipJiggingStopTimeDown",
            10204 => "My.Strings.ToolTipStepJigging",
            10205 => "My.Strings.ToolTipStepNumber",
            10206 => "My.Strings.ToolTipMudBottomSystem",
            10207 => "My.Strings.ToolTipBottomSensitivity",
            10208 => "My.Strings.ToolTipDriftSystem",
            10209 => "My.Strings.ToolTipCurrentDriftSystem",
            10291 => "My.Strings.ToolTipDriftSystemTime",
            10292 => "My.Strings.ToolTipDriftSystemDistance",
            10293 => "My.Strings.ToolTipDriftSystemPercent",
            10210 => "My.Strings.ToolTipBrake",
            10231 => "My.Strings.ToolTipSquidSettingsScreen",
            10232 => "My.Strings.ToolTipMackerelBeltSettingsScreen",
            10300 => "My.Strings.ToolTipMaintenanceScreen",
            10301 => "My.Strings.ToolTipSlackUp",
            10302 => "My.Strings.ToolTipSlackDown",
            10303 => "My.Strings.ToolTipBottomSensitivitySlack",
            10313 => "My.Strings.ToolTipBottomSensitivitySpeed",
            10304 => "My.Strings.ToolTipDownSpeedMax",
            10305 => "My.Strings.ToolTipUpSpeedMax",
            10306 => "My.Strings.ToolTipStopAtZero",
            10307 => "My.Strings.ToolTipLineLength",
            10308 => "My.Strings.ToolTipLineDiameter",
            10309 => "My.Strings.ToolTipReset",
            10310 => "My.Strings.ToolTipPoweredStart",
            10311 => "My.Strings.ToolTipSinkerWeight",
            10401 => "My.Strings.ToolTipDNGJig",
            10402 => "My.Strings.ToolTipJiggingDownSpeedControl",
            10403 => "My.Strings.ToolTipJiggingDownSpeed",
            10404 => "My.Strings.ToolTipDecelerationDistance",
            10405 => "My.Strings.ToolTipTangleCounter",
            10406 => "My.Strings.ToolTipCustomJig1",
            10407 => "My.Strings.ToolTipCustomJig2",
            10408 => "My.Strings.ToolTipCustomJig3",
            10409 => "My.Strings.ToolTipCustomJig4",
            10500 => "My.Strings.ToolTipFishingSystemsPage1",
            10501 => "My.Strings.ToolTipDNGFishingSystem",
            10502 => "My.Strings.ToolTipBaitFishingSystem",
            10503 => "My.Strings.ToolTipPollockFishingSystem",
            10504 => "My.Strings.ToolTipStepFishingSystem",
            10505 => "My.Strings.ToolTipSquidFishingSystem",
            10506 => "My.Strings.ToolTipMackerelFishingSystem",
            10507 => "My.Strings.ToolTipNorwayFishingSystem",
            10508 => "My.Strings.ToolTipFaroeFishingSystem",
            10509 => "My.Strings.ToolTipBrakeFishingSystem",
            10510 => "My.Strings.ToolTipLineHaulFishingSystem",
            15500 => "My.Strings.ToolTipFishingSystemsPage2",
            15501 => "My.Strings.ToolTipMackerelScotlandFishingSystem",
            15502 => "My.Strings.ToolTipMackerelBeltFishingSystem",
            15503 => "My.Strings.ToolTipSearchFishingSystem",
            15504 => "My.Strings.ToolTipSearchDownFishingSystem",
            15505 => "My.Strings.ToolTipSearchUpFishingSystem",
            15506 => "My.Strings.ToolTipCustomFishingSystem1",
            15507 => "My.Strings.ToolTipCustomFishingSystem2",
            15508 => "My.Strings.ToolTipCustomFishingSystem3",
            15509 => "My.Strings.ToolTipCustomFishingSystem4",
            15510 => "My.Strings.ToolTipCustomFishingSystem5",
            10600 => "My.Strings.ToolTipExtraSettingsScreen",
            10601 => "My.Strings.ToolTipLanguage",
            10602 => "My.Strings.ToolTipBacklight",
            10603 => "My.Strings.ToolTipBuzzer",
            10604 => "My.Strings.ToolTipBuzzWhenHauling",
            10605 => "My.Strings.ToolTipAutoDownTime",
            10606 => "My.Strings.ToolTipPowerFactor",
            10607 => "My.Strings.ToolTipUnitSystem",
            10608 => "My.Strings.ToolTipPinStatus",
            10609 => "My.Strings.ToolTipSimpleMode",
            10700 => "My.Strings.ToolTipServiceScreen",
            10701 => "My.Strings.ToolTipFactoryReset",
            10702 => "My.Strings.ToolTipCurrentOffset",
            10703 => "My.Strings.ToolTipPowerDivider",
            10704 => "My.Strings.ToolTipPowerCalculationDelay",
            10705 => "My.Strings.ToolTipArmPresent",
            11100 => "My.Strings.ToolTipCommOverviewScreen",
            11101 => "My.Strings.ToolTipCommOverviewMachine",
            12100 => "My.Strings.ToolTipCommSettingsScreen",
            12101 => "My.Strings.ToolTipCommMode",
            12102 => "My.Strings.ToolTipRsId",
            12103 => "My.Strings.ToolTipBuzzerType",
            12104 => "My.Strings.ToolTipAlwaysAtLeastOneJigging",
            13000 => "My.Strings.ToolTipWifiScreen",
            13001 => "My.Strings.ToolTipWifiAP",
            13002 => "My.Strings.ToolTipWifi",
            13003 => "My.Strings.ToolTipWifiScan",
            13800 => "My.Strings.ToolTipGpsScreen",
            13900 => "My.Strings.ToolTipInfoScreen",
            14000 => "My.Strings.ToolTipTuningScreen",
            14001 => "My.Strings.ToolTipMachineID10",
            14002 => "My.Strings.ToolTipMachineID1",
            14003 => "My.Strings.ToolTipPwm",
            14004 => "My.Strings.ToolTipAdms",
            14005 => "My.Strings.ToolTipAutoTune",
            19900 => "My.Strings.ToolTipSerialScreen",
            19901 => "My.Strings.ToolTipSerial1",
            19902 => "My.Strings.ToolTipSerial2",
            19903 => "My.Strings.ToolTipSerial3",
            19904 => "My.Strings.ToolTipSerial4",
            19905 => "My.Strings.ToolTipSerial5",
            _ => null,
        };
    }


}
