/*
 * Maps raw variable IDs to jigging indices through one switch, and any unlisted ID returns 0. Only
 * normalID and the four custom indices can be returned.
 */
namespace R1_Setup.Repositories
{
    internal class JiggingIDRepo
    {
        //Variabler för att dela upp metoden GetFromVariableID i mindre metoder, undviker cyclomatic complexity
        public const int jiggingSystemMarker = 7855;
        public const int normalID = 1;
        public const int stepID = 2;
        public const int squidID = 3;
        public const int equipmentID = 4;
        public const int custom1ID = 6;
        public const int custom2ID = 7;
        public const int custom3ID = 8;
        public const int custom4ID = 9;
        public const int custom5ID = 10;
        public const int completeSearchID = 12;
        public const int bottomSearchID = 13;
        public const int surfaceSearchID = 14;

        /// <summary>
        /// 10401 gives normalID (1) and 10407 gives custom2ID (7). IDs such as 10402 or 10405 give
        /// 0.
        /// </summary>
        public static int GetFromVariableID(int id)
        {
            return id switch
            {
                10401 => normalID, //Normal
                10406 => custom1ID,
                10407 => custom2ID,
                10408 => custom3ID,
                10409 => custom4ID,
                _ => 0,
            };
        }
    }
}
