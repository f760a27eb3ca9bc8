/*
 * Maps numeric error codes to message text through a dictionary that the static constructor fills
 * once, before first use, fetching each message from StringTable at that moment. GetMessage looks
 * a code up and throws rather than returning a default when the code is unknown, so callers must
 * pass a listed code or catch the exception.
 */
using System;
using System.Collections.Generic;
namespace ErrorCodes
{
    internal static class ErrorMessageTable
    {
        /// <summary>
        /// Keys fall in two consecutive runs: 2148532225 through 2148532273 (49 codes) and
        /// 2148532325 through 2148532338 (14 codes). Any code between or outside them is absent.
        /// </summary>
        private static readonly Dictionary<uint, string> messages;
        /// <summary>
        /// Does two lookups, ContainsKey then the indexer. For example, 2148532300 falls in the gap
        /// between the runs, so it throws ArgumentOutOfRangeException; its parameter name and
        /// message come from StringTable, and the message is formatted with the code.
        /// </summary>
        public static string GetMessage(uint code)
        {
            if (messages.ContainsKey(code))
            {
                return messages[code];
            }
            throw new ArgumentOutOfRangeException(StringTable.StringTable.GetString(6350), string.Format(StringTable.StringTable.GetString(6372), code));
        }
        /// <summary>
        /// Runs once before the first GetMessage call. The collection initializer uses Add, so a
        /// repeated key would throw here and surface as TypeInitializationException, and the class
        /// would stay unusable afterward.
        /// </summary>
        static ErrorMessageTable()
        {
            // To add a code, append one pair with a unique key. Its message is read from
            // StringTable only once, at this point.
            messages = new Dictionary<uint, string> { { 2148532225u, StringTable.StringTable.GetString(6434) }, { 2148532226u, StringTable.StringTable.GetString(6512) }, { 2148532227u, StringTable.StringTable.GetString(6616) }, { 2148532228u, StringTable.StringTable.GetString(6684) }, { 2148532229u, StringTable.StringTable.GetString(6834) }, { 2148532230u, StringTable.StringTable.GetString(6940) }, { 2148532231u, StringTable.StringTable.GetString(7050) }, { 2148532232u, StringTable.StringTable.GetString(7138) }, { 2148532233u, StringTable.StringTable.GetString(7294) }, { 2148532234u, StringTable.StringTable.GetString(7386) }, { 2148532235u, StringTable.StringTable.GetString(7480) }, { 2148532236u, StringTable.StringTable.GetString(7634) }, { 2148532237u, StringTable.StringTable.GetString(7802) }, { 2148532238u, StringTable.StringTable.GetString(7902) }, { 2148532239u, StringTable.StringTable.GetString(8038) }, { 2148532240u, StringTable.StringTable.GetString(8234) }, { 2148532241u, StringTable.StringTable.GetString(8352) }, { 2148532242u, StringTable.StringTable.GetString(8516) }, { 2148532243u, StringTable.StringTable.GetString(8668) }, { 2148532244u, StringTable.StringTable.GetString(8774) }, { 2148532245u, StringTable.StringTable.GetString(8904) }, { 2148532246u, StringTable.StringTable.GetString(9028) }, { 2148532247u, StringTable.StringTable.GetString(9140) }, { 2148532248u, StringTable.StringTable.GetString(9256) }, { 2148532249u, StringTable.StringTable.GetString(9402) }, { 2148532250u, StringTable.StringTable.GetString(9480) }, { 2148532251u, StringTable.StringTable.GetString(9614) }, { 2148532252u, StringTable.StringTable.GetString(9728) }, { 2148532253u, StringTable.StringTable.GetString(9856) }, { 2148532254u, StringTable.StringTable.GetString(9954) }, { 2148532255u, StringTable.StringTable.GetString(10050) }, { 2148532256u, StringTable.StringTable.GetString(10130) }, { 2148532257u, StringTable.StringTable.GetString(10238) }, { 2148532258u, StringTable.StringTable.GetString(10354) }, { 2148532259u, StringTable.StringTable.GetString(10468) }, { 2148532260u, StringTable.StringTable.GetString(10588) }, { 2148532261u, StringTable.StringTable.GetString(10698) }, { 2148532262u, StringTable.StringTable.GetString(10822) }, { 2148532263u, StringTable.StringTable.GetString(10936) }, { 2148532264u, StringTable.StringTable.GetString(11000) }, { 2148532265u, StringTable.StringTable.GetString(11138) }, { 2148532266u, StringTable.StringTable.GetString(11278) }, { 2148532267u, StringTable.StringTable.GetString(11342) }, { 2148532268u, StringTable.StringTable.GetString(11476) }, { 2148532269u, StringTable.StringTable.GetString(11562) }, { 2148532270u, StringTable.StringTable.GetString(11662) }, { 2148532271u, StringTable.StringTable.GetString(11730) }, { 2148532272u, StringTable.StringTable.GetString(11898) }, { 2148532273u, StringTable.StringTable.GetString(12024) }, { 2148532325u, StringTable.StringTable.GetString(12170) }, { 2148532326u, StringTable.StringTable.GetString(12346) }, { 2148532327u, StringTable.StringTable.GetString(12438) }, { 2148532328u, StringTable.StringTable.GetString(12622) }, { 2148532329u, StringTable.StringTable.GetString(12774) }, { 2148532330u, StringTable.StringTable.GetString(12936) }, { 2148532331u, StringTable.StringTable.GetString(13040) }, { 2148532332u, StringTable.StringTable.GetString(13172) }, { 2148532333u, StringTable.StringTable.GetString(13364) }, { 2148532334u, StringTable.StringTable.GetString(13464) }, { 2148532335u, StringTable.StringTable.GetString(13540) }, { 2148532336u, StringTable.StringTable.GetString(13622) }, { 2148532337u, StringTable.StringTable.GetString(13728) }, { 2148532338u, StringTable.StringTable.GetString(13866) } };
        }
    }
}
