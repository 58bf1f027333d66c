/*
 * Holds single-character strings that a label shows as glyphs when it uses a font that maps these
 * code points, grouped by the IM, FA and FO prefixes. Utils.GetIcons reads several FO entries with
 * [0] to get the char itself. This works because each string is exactly one UTF-16 unit, so
 * changing a value here also changes the alarm icons built there.
 */
namespace JalreNor
{
    /// <summary>
    /// Class that stores the unicode characters of the icons fonts.
    /// </summary>
    public static class Icons
    {
        /// <summary>
        /// These are static readonly fields, not constants, so they cannot be used as case labels
        /// or attribute arguments. Code that needs a char value indexes the string instead.
        /// </summary>
        public static readonly string IMCross = "\uED6C";
        public static readonly string IMCheckMark = "\uED6F";
        public static readonly string IMSoundMedium = "\uED90";
        public static readonly string IMMenuDots = "\uEC6A";
        public static readonly string IMSearch = "\uEB36";
        public static readonly string IMWarning = "\uED50";
        public static readonly string IMInfo = "\uED64";
        public static readonly string IMArrowDown = "\uEDC9";
        public static readonly string IMSun2 = "\uECCF";
        public static readonly string IMDayNight2 = "\uECD2";
        public static readonly string IMFan = "\uECD4";
        public static readonly string IMExit3 = "\uED7B";

        /// <summary>
        /// FAArrowRight and FAAngleRight hold the same value, so both names show the same glyph.
        /// </summary>
        public static readonly string FAArrowRight = "\uF105";
        public static readonly string FAArrowLeft = "\uF060";
        public static readonly string FAAngleDown = "\uF107";
        public static readonly string FALocationAlt = "\uF3C5";
        public static readonly string FAPhone = "\uF095";
        public static readonly string FATimes = "\uF00D";
        public static readonly string FARedo = "\uF01E";
        public static readonly string FABell = "\uF0F3";
        public static readonly string FARoute = "\uF4D7";
        public static readonly string FAExclamationTriangle = "\uF071";
        public static readonly string FALock = "\uF023";
        public static readonly string FALockAlt = "\uF30D";
        public static readonly string FAUnLock = "\uF09C";
        public static readonly string FACogs = "\uF085";
        public static readonly string FACog = "\uF013";
        public static readonly string FAThermometerQuarter = "\uF2CA";
        public static readonly string FAGlobe = "\uF0AC";
        public static readonly string FAArrowAltCircleLeft = "\uF359";
        public static readonly string FAMale = "\uF183";
        public static readonly string FADoorOpen = "\uF52B";
        public static readonly string FAExclamation = "\uF12A";
        public static readonly string FAPlusSquare = "\uF0FE";
        public static readonly string FALightBulb = "\uF0EB";
        public static readonly string FALightBulbOn = "\uF672";
        public static readonly string FAFan = "\uF863";
        public static readonly string FAStop = "\uF28D";
        /// <summary>
        /// FAStop and FAStop2 hold different values, so they are two distinct glyphs despite the
        /// shared name stem. The same holds for FAUndo and FAUndo2.
        /// </summary>
        public static readonly string FAStop2 = "\uF04D";
        public static readonly string FAArrowDown = "\uF063";
        public static readonly string FAArrowUp = "\uF062";
        public static readonly string FASettings = "\uF1DE";
        public static readonly string FAAngleRight = "\uF105";
        public static readonly string FAMoon = "\uF186";
        public static readonly string FATablet = "\uF3FA";
        public static readonly string FAPeopleCarry = "\uF4CE";
        public static readonly string FADoNotEntry = "\uF5EC";
        public static readonly string FABiohazard = "\uF780";
        public static readonly string FABroom = "\uF51A";
        public static readonly string FASlidersV = "\uF3F1";
        public static readonly string FAEye = "\uF06E";
        /// <summary>
        /// This value equals the literal that GetIcons in Utils uses for NotClosedAlarm, but that
        /// code does not read this field, so editing one leaves the other unchanged.
        /// </summary>
        public static readonly string FASnowFlake = "\uF2DC";
        public static readonly string FALongArrowUp = "\uF176";
        public static readonly string FALongArrowDown = "\uF175";
        public static readonly string FAArrowToTop = "\uF341";
        public static readonly string FAArrowToBottom = "\uF33D";
        public static readonly string FACircle = "\uF111";
        public static readonly string FASave = "\uF0C7";
        public static readonly string FAWheelChair = "\uF193";
        public static readonly string FASignOut = "\uF08B";
        public static readonly string FAHourglassStart = "\uF251";
        public static readonly string FAUndo = "\uF0E2";
        public static readonly string FAInfo = "\uF05A";
        public static readonly string FAUndo2 = "\uF1DA";
        public static readonly string FADownload = "\uF019";
        public static readonly string FAExchange = "\uF0EC";

        /// <summary>
        /// All seven FO entries are read by Utils.GetIcons, either for an alarm type or for an
        /// alarm status. Keep each string to one character, because GetIcons takes only index 0.
        /// </summary>
        public static readonly string FOFall = "\uE813";
        public static readonly string FOEpilepsy = "\uE80D";
        public static readonly string FOBell = "\uE80C";
        public static readonly string FOEmergency = "\uE806";
        public static readonly string FOPresent = "\uE804";
        public static readonly string FOSocialCare = "\uE818";
        public static readonly string FOOutOfBed = "\uE814";
    }
}
