/*
 * Device model identifiers, most shown to users through a Description attribute read from
 * System.ComponentModel. Numbers are grouped: 1 to 6, 10 to 22, 31 to 38 and 40 to 55, with
 * negative separators and NONE at zero. The explicit values keep each model's number stable when
 * members are added or reordered.
 */
using System.ComponentModel;

namespace LanvaVo.Device.Parameters
{
    public enum DeviceModel
    {
        /// <summary>
        /// Negative members and NONE carry no Description attribute, so code reading display text
        /// must handle its absence.
        /// </summary>
        SEPARATOR1 = -1,
        SEPARATOR2 = -2,
        NONE = 0,

        // Nowa wersja [ZEXN800]
        [Description("ZERN-800 PLUS")] ZERN_800 = 1,
        [Description("ZEEN-800 PLUS")] ZEEN_800 = 2,
        [Description("ZERN-2000 PLUS")] ZERN_2000 = 3,
        [Description("ZEEN-2000 PLUS")] ZEEN_2000 = 4,
        [Description("ZHSN")] ZHSN = 5,
        [Description("UHEN 2,5 PLUS")] UHEN25_PLUS = 6,

        [Description("RZEN-2000")] RZEN_2000 = 10,
        [Description("ZERN-1500")] ZERN_1500 = 11,
        [Description("ZEEN-1500")] ZEEN_1500 = 12,
        [Description("ZERN-4000")] ZERN_4000 = 13,
        [Description("ZEEN-4000")] ZEEN_4000 = 14,
        [Description("ZERN-3000")] ZERN_3000 = 15,
        [Description("ZEEN-3000")] ZEEN_3000 = 16,
        [Description("ZERN-5000")] ZERN_5000 = 17,
        [Description("ZEEN-5000")] ZEEN_5000 = 18,
        [Description("ZERN-4000 PLUS")] ZERN_4000_PLUS = 19,
        [Description("ZEEN-4000 PLUS")] ZEEN_4000_PLUS = 20,
        [Description("ZEEN-3000 PLUS")] ZEEN_3000_PLUS = 21,
        [Description("ZERN-3000 PLUS")] ZERN_3000_PLUS = 22,

        /// <summary>
        /// This group reuses display texts from earlier members: BASCOM_ZERN_1500 (31) and
        /// ZERN_1500 (11) carry the same Description, as do 36 and 6, so display text alone cannot
        /// pick one member.
        /// </summary>
        [Description("ZERN-1500")] BASCOM_ZERN_1500 = 31,
        [Description("ZEEN-1500")] BASCOM_ZEEN_1500 = 32,
        [Description("ZERN-4000")] BASCOM_ZERN_4000 = 33,
        [Description("ZEEN-4000")] BASCOM_ZEEN_4000 = 34,
        [Description("UHEN 2,5 CNC")] BASCOM_UHEN25_CNC = 35,
        [Description("UHEN 2,5 PLUS")] BASCOM_UHEN25_PLUS = 36,
        [Description("UHEN 10 PLUS")] BASCOM_UHEN10_PLUS = 37,
        [Description("ZHCN-315RCNC")] BASCOM_ZHCN_315RCNC = 38,

        /// <summary>
        /// From 40 on, the member name and the shown Description text differ, so lookups must go by
        /// the enum value.
        /// </summary>
        [Description("LITTLE BEAT PLUS")] ZEEN_800_IXNORO = 40,
        [Description("GERAT EFW-160")] ZERN_800_LORRILIA = 41,
        [Description("GERAT EFW-400")] ZERN_2000_LORRILIA = 42,
        [Description("GERAT EFW-500")] ZERN_3000_LORRILIA = 43,
        [Description("ZENTAVAN")] ZERN_800_ZENTAVAN = 44,
        [Description("BEAT TR v.2")] ZEEN_2000_IXNORO = 45,
        [Description("BEAT HF v.2")] ZEEN_5000_IXNORO = 46,
        [Description("PRIVOTEC 1.0")] ZERN_800_TELROREL = 47,
        [Description("CUB160")] ZERN_800_OBVARA = 48,
        [Description("ZENTAVAN-400")] ZERN_2000_ZENTAVAN = 49,
        [Description("BEAT MV2")] ZERN_2000_IXNORO = 50,
        [Description("SYREVAN-800 PLUSE")] ZEEN_800_MIDEREL = 51,
        [Description("SYREVAN-2000 PLUSE")] ZEEN_2000_MIDEREL = 52,
        [Description("SYREVAN-3000 PLUSE")] ZEEN_3000_MIDEREL = 53,
        [Description("LITTLE BEAT")] ZERN_800_IXNORO = 54,
        /// <summary>
        /// Adding a model after this needs a new explicit number; 55 is the highest in use.
        /// </summary>
        [Description("PRIVOTEC 2.0")] ZEEN_2000_TELROREL_Privotec = 55
    }
}
