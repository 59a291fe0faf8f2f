/*
 * Maps a numeric parameter id to a VindaVariable that describes how that parameter is shown and
 * edited. Each listed id gets a fixed VariableType, two numeric constructor arguments, an icon
 * bitmap loaded from the Assets folder and, for a few ids, a SpecialCoefficient. The ids are
 * grouped by region into DOWN (101xx), UP (102xx), BTN (103xx), MACRO (104xx, 105xx, 155xx) and
 * display or status blocks whose ids mostly return null. Nothing is cached, so every call builds a
 * new object and reads its image file again. Ids that are not listed fall through to a default
 * VariableType.None entry.
 */
namespace R1_Setup
{
    /// <summary>
    /// A stateless lookup table with no fields. Get is its only member, so callers can use it from
    /// any thread without setup and without any order of calls.
    /// </summary>
    public class VindaVariableRepo
    {
        /// <summary>
        /// Picks the result from one switch on id, with three kinds of outcome: a configured
        /// VindaVariable, null for ids listed but given no entry, or a None-typed placeholder for
        /// every other id. Each case label is a compile-time constant, and C# rejects duplicate
        /// labels, so each id can appear only once. Before adding an id, search the whole switch
        /// for it, because the build fails if the id is already listed.
        /// </summary>
        public static VindaVariable Get(int id)
        {
            switch (id)
            {
                #region DOWN
                // DOWN group, ids 10101–10141. Icons are shared between ids, so an image says
                // nothing about uniqueness: Power_Percent_Icon is used by 10102, 10111 and 10132.
                case 10101:
                    return new VindaVariable(id, 0, 16, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Fish_Sensitivity_Icon.png"));
                case 10102:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Power_Percent_Icon.png"));

                case 10103:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Jigging_Power_Icon.png"));
                case 10104:
                    // InputUnit is used here and for 10105, 10131, 10307 and 10404. The other
                    // numeric entries use plain Input, so changing this type moves the id into a
                    // different handling path wherever VariableType is switched on.
                    return new VindaVariable(id, 0, 19999, VariableType.InputUnit, new Avalonia.Media.Imaging.Bitmap("Assets/Jigging_Length_Icon.png"));
                case 10105:
                    return new VindaVariable(id, 0, 19999, VariableType.InputUnit, new Avalonia.Media.Imaging.Bitmap("Assets/Bottom_Margin_Icon.png"));

                case 10111:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Power_Percent_Icon.png"));
                case 10112:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Stop_Time_Surface_Icon.png"));
                case 10113:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Jigging_Down_Stop_Time_Icon.png"));
                case 10114:
                    // The numeric pair 10 and 500 recurs for 10114, 10115, 10137, 10141 and 10305.
                    // The similar entries 10304 and 10403 use 10 and 600 instead, so related ids
                    // are not guaranteed to share limits.
                    return new VindaVariable(id, 10, 500, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/RPM_Arrow_Up_Icon.png"));
                case 10115:
                    return new VindaVariable(id, 10, 500, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/RPM_Arrow_Down_Icon.png"));

                case 10121:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Belt_Length_Icon.png"));
                case 10122:
                    return new VindaVariable(id, 10, 250, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Belt_Speed_Icon.png"));

                case 10131:
                    return new VindaVariable(id, 0, 9999, VariableType.InputUnit, new Avalonia.Media.Imaging.Bitmap("Assets/Decrease_Depth_Icon.png"));
                case 10132:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Power_Percent_Icon.png"));
                case 10133:
                    // The object initializer runs after the constructor, so SpecialCoefficient
                    // overrides whatever the constructor or the property default set. Entries
                    // without an initializer keep that default. In this group only 10133, 10134
                    // and 10135 set it, each to 10.
                    return new VindaVariable(id, 0, 79, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Hauling_Time_Icon.png")) { SpecialCoefficient = 10 };
                case 10134:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Relax_Time_Icon.png")) { SpecialCoefficient = 10 };
                case 10135:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Stop_Time_Surface_Icon.png")) { SpecialCoefficient = 10 };
                case 10136:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Jigging_Down_Stop_Time_Icon.png"));
                case 10137:
                    return new VindaVariable(id, 10, 500, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/RPM_Arrow_Up_Icon.png"));
                case 10141:
                    return new VindaVariable(id, 10, 500, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Jigging_Power_Icon.png"));
                #endregion
                #region UP
                case 10201:
                    // A fractional coefficient is assigned here (0.1), so SpecialCoefficient is
                    // not integer-typed. The values 10 and 30 elsewhere are stored the same way.
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Bottom_Check_Interval_Icon.png")) { SpecialCoefficient = 0.1 };
                case 10202:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Jigging_Stop_Time_Up_Icon.png"));
                case 10203:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Jigging_Down_Stop_Time_Icon.png"));
                case 10204:
                    // Every Toggle entry in the table passes 0 and 1 as its numeric arguments
                    // (10204, 10206, 10208, 10306, 10310, 10402, 10705).
                    return new VindaVariable(id, 0, 1, VariableType.Toggle, new Avalonia.Media.Imaging.Bitmap("Assets/Step_Jigging_Icon.png"));
                case 10205:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Step_Number.png"));
                case 10206:
                    return new VindaVariable(id, 0, 1, VariableType.Toggle, new Avalonia.Media.Imaging.Bitmap("Assets/Mud_Bottom_Icon.png"));
                case 10207:
                    // 10207 is the only entry with a coefficient of 30.
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Bottom_Sensitivity_Icon.png")) { SpecialCoefficient = 30 };
                case 10208:
                    return new VindaVariable(id, 0, 1, VariableType.Toggle, new Avalonia.Media.Imaging.Bitmap("Assets/Drift_Icon.png"));

                // 10291–10293 are listed before 10210. A switch matches by value, not by position,
                // so their place in the source has no effect on lookup.
                case 10291:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Drift_T_Icon.png"));
                case 10292:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Drift_M_Icon.png"));
                case 10293:
                    return new VindaVariable(id, 0, 99, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Drift_P_Icon.png"));
                case 10210:
                    // 10210 is the last entry of the UP region and uses 0 and 30, a narrower pair
                    // than the 0 and 99 used by most UP inputs.
                    return new VindaVariable(id, 0, 30, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Brake_Icon.png"));
                #endregion
                #region BTN
                // BTN group, ids 10301–10313. The three slack entries take 0 and 255.
                case 10301:
                    return new VindaVariable(id, 0, 255, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Slack_Up_Icon.png"));
                case 10302:
                    return new VindaVariable(id, 0, 255, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Slack_Down_Icon.png"));
                case 10303:
                    return new VindaVariable(id, 0, 255, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Bottom_Sensitivity_Slack_Icon.png"));

                case 10313:
                    // 10313 sits between 10303 and 10304 in the source and belongs to the BTN
                    // region even though its number is out of sequence.
                    return new VindaVariable(id, 0, 100, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Bottom_Sensitivity_Speed.png"));

                case 10304:
                    return new VindaVariable(id, 10, 600, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/RPM_Arrow_Down_Icon.png"));
                case 10305:
                    return new VindaVariable(id, 10, 500, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/RPM_Arrow_Up_Icon.png"));
                case 10306:
                    return new VindaVariable(id, 0, 1, VariableType.Toggle, new Avalonia.Media.Imaging.Bitmap("Assets/Stop_Icon.png"));
                case 10307:
                    // This entry uses the widest pair in the table, 10000 and 999000, and its
                    // lower value is far above the 0 that most entries start from.
                    return new VindaVariable(id, 10000, 999000, VariableType.InputUnit, new Avalonia.Media.Imaging.Bitmap("Assets/Icon91.png"));
                case 10308:
                    return new VindaVariable(id, 1, 50, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Icon92.png")) { SpecialCoefficient = 10 };
                case 10309:
                    // The only ButtonSingleUse entry. Like the fishing-system buttons it passes 0
                    // and 0.
                    return new VindaVariable(id, 0, 0, VariableType.ButtonSingleUse, new Avalonia.Media.Imaging.Bitmap("Assets/Reset_Icon.png"));
                case 10310:
                    return new VindaVariable(id, 0, 1, VariableType.Toggle, new Avalonia.Media.Imaging.Bitmap("Assets/Powered_Start.png"));
                case 10311:
                    // 10311 has a non-zero lower value (20) and a coefficient of 10. 10308 above
                    // also combines a non-zero lower value (1) with a coefficient of 10.
                    return new VindaVariable(id, 20, 50, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Sinker_Weight_Icon.png")) { SpecialCoefficient = 10 };
                #endregion

                #region MACRO
                // Jigging-system ids 10401–10409 do not share one type: 10401 and 10406–10409 are
                // ButtonJiggingSystem, 10402 is a Toggle, 10403 and 10405 are Input, and 10404 is
                // InputUnit. Code that assumes every 104xx id is a button would misread these
                // entries.
                case 10401: // Jigging System SK 1 : DNG
                    return new VindaVariable(id, 0, 0, VariableType.ButtonJiggingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/DNG_Icon.png"));
                case 10402: // Jigging System SK 2 : Max Hack 
                    return new VindaVariable(id, 0, 1, VariableType.Toggle, new Avalonia.Media.Imaging.Bitmap("Assets/MAX_Arrow_Right_Icon.png"));
                case 10403: // Jigging System SK 3 : RPM Höjning
                    return new VindaVariable(id, 10, 600, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/RPM_Arrow_Right_Icon.png"));
                case 10404: // Jigging System SK 4 : Nedtagningshastighet
                    return new VindaVariable(id, 0, 9999, VariableType.InputUnit, new Avalonia.Media.Imaging.Bitmap("Assets/Deceleration_Distance_Icon.png"));
                case 10405: // Jigging System SK 5 : Motverka trasslingar, nedtagning
                    return new VindaVariable(id, 0, 10, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Tangle_Icon.png"));
                case 10406: // Jigging System SK 6:
                    // 10406–10409 pass 0 and 240, unlike 10401, which passes 0 and 0 with the same
                    // ButtonJiggingSystem type. They reuse the Custom_1–Custom_4 icons that
                    // 15506–15509 also load.
                    return new VindaVariable(id, 0, 240, VariableType.ButtonJiggingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_1_Icon.png"));
                case 10407: // Jigging System SK 7:
                    return new VindaVariable(id, 0, 240, VariableType.ButtonJiggingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_2_Icon.png"));
                case 10408: // Jigging System SK 8:
                    return new VindaVariable(id, 0, 240, VariableType.ButtonJiggingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_3_Icon.png"));
                case 10409: // Jigging System SK 9:
                    return new VindaVariable(id, 0, 240, VariableType.ButtonJiggingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_4_Icon.png"));

                // Every fishing-system entry in 10501–10510 and 15501–15505 is ButtonFishingSystem
                // with 0 and 0. Only the icon differs between them, and 10509 reuses Brake_Icon,
                // which 10210 also uses.
                case 10501: // Fishing System SK 1 : DNG
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/DNG_Icon.png"));
                case 10502: // Fishing System SK 2 : Bait
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Bait_Icon.png"));
                case 10503: // Fishing System SK 3 : Pollock
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Pollock_Icon.png"));
                case 10504: // Fishing System SK 4 : Cod
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Step_Jigging_Icon.png"));
                case 10505: // Fishing System SK 5 : Squid
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Squid_Icon.png"));
                case 10506: // Fishing System SK 6 : Mackerel
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Mackerel_Icon.png"));
                case 10507: // Fishing System SK 7 : Linfiske (Norwegian Linjefiske)
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Norwegian_FS.png"));
                case 10508: // Fishing System SK 8 : Bottenlinjefiske (Faeroe Linjefiske)
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Faroese_FS.png"));
                case 10509: // Fishing System SK 9 : Spridningslinjefiske
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Brake_Icon.png"));
                case 10510: // Fishing System SK 10 : Linehal
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Line_Haul_Icon.png"));
                case 15501: // Fishing System SK 1 : Mackerel Scotland Icon
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Mackerel_Scotland_Icon.png"));
                case 15502: // Fishing System SK 2 : Mackerel Belts Icon
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Mackerel_Belt_Icon.png"));
                case 15503: // Fishing System SK 3 : Total Search Icon
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Total_Search_Icon.png"));
                case 15504: // Fishing System SK 4 : Search Down Icon
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Search_Down_Icon.png"));
                case 15505: // Fishing System SK 5 : Search Up Icon
                    return new VindaVariable(id, 0, 0, VariableType.ButtonFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Search_Up_Icon.png"));
                // 15506–15510 are the only ButtonUserFishingSystem entries. Each passes 0 and 1,
                // so they differ from the fixed fishing buttons both in type and in numeric range.
                case 15506: // Fishing System SK 6 : Användarprogram 1
                    return new VindaVariable(id, 0, 1, VariableType.ButtonUserFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_1_Icon.png"));
                case 15507: // Fishing System SK 7 : Användarprogram 2
                    return new VindaVariable(id, 0, 1, VariableType.ButtonUserFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_2_Icon.png"));
                case 15508: // Fishing System SK 8: Användarprogram 3
                    return new VindaVariable(id, 0, 1, VariableType.ButtonUserFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_3_Icon.png"));
                case 15509: // Fishing System SK 9: Användarprogram 4
                    return new VindaVariable(id, 0, 1, VariableType.ButtonUserFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_4_Icon.png"));
                case 15510: // Fishing System SK 10: Användarprogram 5
                    return new VindaVariable(id, 0, 1, VariableType.ButtonUserFishingSystem, new Avalonia.Media.Imaging.Bitmap("Assets/Custom_5_Icon.png"));
                #endregion
                // 10705 lies outside every region. It returns a Toggle, while its numeric
                // neighbours 10700–10704 return null, so a caller cannot infer the result from the
                // id range.
                case 10705: // Arm Knapp
                    return new VindaVariable(id, 0, 1, VariableType.Toggle, new Avalonia.Media.Imaging.Bitmap("Assets/Arm_Icon.png"));

                #region visningsstuff
                // Listed ids that return null are kept apart from the default branch. Get(10600)
                // yields null, whereas an unlisted id yields an object, so callers can tell "known
                // but not shown" from "unknown" only by checking for null first.
                case 10600:
                    return null;
                case 10601: // Motor
                    // Display settings 10601–10604 are plain Input entries. Their ranges vary
                    // widely: 0 and 1 for 10601, 0 and 10 for 10602, 0 and 4 for 10603, and 0 and
                    // 20000 for 10604.
                    return new VindaVariable(id, 0, 1, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Eng_Icon.png"));
                case 10602: // Lampa
                    return new VindaVariable(id, 0, 10, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Bulb_On_Icon.png"));
                case 10603: // Ljud
                    return new VindaVariable(id, 0, 4, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Sound_Icon.png"));
                case 10604: // Ljudsignal vid inhalning
                    return new VindaVariable(id, 0, 20000, VariableType.Input, new Avalonia.Media.Imaging.Bitmap("Assets/Buzz_When_Hauling_Icon.png"));
                // 10605–10609, 10700–10704, 11100–11101 and 12100–12104 all return null, so
                // callers receive no object, type or icon for them.
                case 10605:
                    return null;
                case 10606:
                    return null;
                case 10607:
                    return null;
                case 10608:
                    return null;
                case 10609:
                    return null;

                case 10700:
                    return null;
                case 10701:
                    return null;
                case 10702:
                    return null;
                case 10703:
                    return null;
                case 10704:
                    return null;

                case 11100:
                    return null;
                case 11101:
                    return null;
                case 12100:
                    return null;
                case 12101:
                    return null;
                case 12102:
                    return null;
                case 12103:
                    return null;
                case 12104:
                    return null;
                #endregion
                #region Sensor Speed
                // The Sensor Speed, clock-and-calendar and Actual Adjustment regions, and
                // 19900–19905 below them, also return null for every listed id.
                case 13000:
                    return null;
                case 13001:
                    return null;
                case 13002:
                    return null;
                case 13003:
                    return null;
                #endregion

                #region Klockan And Kalender

                case 13800:
                    return null;

                case 13900:
                    return null;

                #endregion

                #region Actual Adjustment
                case 14000:
                    return null;
                case 14001:
                    return null;
                case 14002:
                    return null;
                case 14003:
                    return null;
                case 14004:
                    return null;
                case 14005:
                    return null;
                #endregion
                case 19900:
                    return null;
                case 19901:
                    return null;
                case 19902:
                    return null;
                case 19903:
                    return null;
                case 19904:
                    return null;

                case 19905:
                    return null;
                // Any id not matched above, for example Get(99999), returns a VindaVariable with
                // that id, numeric arguments 0 and 0, VariableType.None and a null bitmap. Callers
                // therefore have to accept both a null result and a result whose image is null.
                default:
                    return new VindaVariable(id, 0, 0, VariableType.None, null);
            }
        }
    }
}
