/*
 * Maps raw variable IDs to fishing-program indices through one switch expression. Listed IDs map
 * to indices 1 through 20. Any other ID returns 0, which no named index uses, so callers can treat
 * 0 as "not a fishing-program ID".
 */
namespace R1_Setup.Repositories
{
    //ID för variabler som innehåller ON/OFF status för fiskeprogrammen
    internal class FishingSystemIDRepo
    {
        //Variabler för att dela upp metoden GetFromVariableID i mindre metoder, undviker cyclomatic complexity
        public const int fishingSystemMarker = 4826;
        /// <summary>
        /// Indices run 1 to 20 without gaps, leaving 0 free as the "not found" result of
        /// GetFromVariableID.
        /// </summary>
        public const int DNG = 1;
        public const int bait = 2;
        public const int pollock = 3;
        public const int step = 4;
        public const int squid = 5;
        public const int mackerel = 6;
        public const int norway = 7;
        public const int faroe = 8;
        public const int brake = 9;
        public const int lineHaul = 10;
        public const int mackerelScotland = 11;
        public const int mackerelBelt = 12;
        public const int search = 13;
        public const int searchDown = 14;
        public const int searchUp = 15;
        public const int custom1 = 16;
        public const int custom2 = 17;
        public const int custom3 = 18;
        public const int custom4 = 19;
        public const int custom5 = 20;
        /// <summary>
        /// IDs 10501–10510 map in order to indices 1–10. IDs 15501–15510 map to 11–20. For example,
        /// 15504 gives searchDown (14) and 10511 gives 0. The order of the cases does not matter
        /// because every key is distinct.
        /// </summary>
        public static int GetFromVariableID(int id)
        {
            return id switch
            {
                10501 => DNG,
                10502 => bait,
                10503 => pollock,
                10504 => step,
                10505 => squid,
                10506 => mackerel,
                10507 => norway,
                10508 => faroe,
                10509 => brake,
                10510 => lineHaul,
                15501 => mackerelScotland,
                15502 => mackerelBelt,
                15506 => custom1,
                15507 => custom2,
                15508 => custom3,
                15509 => custom4,
                15510 => custom5,
                15503 => search,
                15504 => searchDown,
                15505 => searchUp,
                _ => 0
            };
        }

    }
}
