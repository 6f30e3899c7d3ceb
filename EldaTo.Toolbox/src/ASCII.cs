/*
 * Defines a fixed catalogue of 256 named values, one for every byte from 0 to 255, each holding
 * its byte in the nested Character struct. Each field's name starts with its code, followed by a
 * label, and that code matches the constructor argument, so a field can be checked by reading its
 * line. Callers take a field and convert it implicitly to byte for raw buffers, to int for
 * arithmetic and comparisons, or to char or string for text. The char and string forms are decoded
 * through code page 1252. No state changes after initialisation, because the fields are readonly
 * and the struct is immutable.
 */
namespace EldaTo.Toolbox
{
    /// <summary>
    /// Every entry is a static readonly field, not a const. That means none of them can be used as
    /// a switch case label, an attribute argument or an optional parameter default. In those
    /// places, use the literal value instead.
    /// </summary>
    public static class ASCII
    {
        #region Control Characters (0–31)
        /// <summary>
        /// The integer literal passed to each constructor converts implicitly to byte because it is
        /// a constant between 0 and 255. A value outside that range, such as new(256), fails to
        /// compile instead of wrapping.
        /// </summary>
        public static readonly Character _0_NUL = new(0);
        /// <summary>
        /// SOH through US continue the NUL entry with consecutive codes 1 to 31, so a value c in
        /// this block satisfies (int)c &lt; 32.
        /// </summary>
        public static readonly Character _1_SOH = new(1);
        public static readonly Character _2_STX = new(2);
        public static readonly Character _3_ETX = new(3);
        public static readonly Character _4_EOT = new(4);
        public static readonly Character _5_ENQ = new(5);
        public static readonly Character _6_ACK = new(6);
        public static readonly Character _7_BEL = new(7);
        /// <summary>
        /// Through code page 1252, bytes below 128 decode to the same code point, so the char form
        /// of _8_BS is '\b' and the char form of _9_TAB is '\t'.
        /// </summary>
        public static readonly Character _8_BS = new(8);
        public static readonly Character _9_TAB = new(9);
        /// <summary>
        /// The char form of _10_LF is '\n'. It is the single-byte line terminator, and writing it
        /// as a byte emits exactly 10.
        /// </summary>
        public static readonly Character _10_LF = new(10);
        public static readonly Character _11_VT = new(11);
        public static readonly Character _12_FF = new(12);
        /// <summary>
        /// A two-byte line ending is _13_CR followed by _10_LF, which is the byte sequence 13, 10
        /// when both go through the byte conversion.
        /// </summary>
        public static readonly Character _13_CR = new(13);
        public static readonly Character _14_SO = new(14);
        public static readonly Character _15_SI = new(15);
        public static readonly Character _16_DLE = new(16);
        public static readonly Character _17_DC1 = new(17);
        public static readonly Character _18_DC2 = new(18);
        public static readonly Character _19_DC3 = new(19);
        public static readonly Character _20_DC4 = new(20);
        public static readonly Character _21_NAK = new(21);
        public static readonly Character _22_SYN = new(22);
        public static readonly Character _23_ETB = new(23);
        public static readonly Character _24_CAN = new(24);
        public static readonly Character _25_EM = new(25);
        public static readonly Character _26_SUB = new(26);
        /// <summary>
        /// ESC is 27, or 0x1B. Its ToString result is a one-character string holding a
        /// non-printable character, so it shows nothing visible when printed on its own.
        /// </summary>
        public static readonly Character _27_ESC = new(27);
        public static readonly Character _28_FS = new(28);
        public static readonly Character _29_GS = new(29);
        public static readonly Character _30_RS = new(30);
        /// <summary>
        /// US is the last code of this block. A test of (int)c &lt; 32 covers all 32 entries from
        /// NUL to US, while DEL at 127 needs a separate check.
        /// </summary>
        public static readonly Character _31_US = new(31);
        #endregion

        #region Punctuation and symbols (32–47)
        /// <summary>
        /// Codes 32 to 126 are the printable ASCII range. In this range the byte, the char and the
        /// string forms all agree on the same symbol.
        /// </summary>
        public static readonly Character _32_Space = new(32);
        /// <summary>
        /// This is the first entry after the space, so a printable, non-space code satisfies 33
        /// &lt;= (int)c &lt;= 126.
        /// </summary>
        public static readonly Character _33_ExclamationMark = new(33);
        /// <summary>
        /// ToString on this entry returns a one-character string containing a double quote. Callers
        /// building quoted output must escape it themselves.
        /// </summary>
        public static readonly Character _34_QuotationMark = new(34);
        public static readonly Character _35_Hash = new(35);
        public static readonly Character _36_Dollar = new(36);
        public static readonly Character _37_Percent = new(37);
        public static readonly Character _38_Ampersand = new(38);
        /// <summary>
        /// The apostrophe is 39, and its char form is the same character as a C# single-quote char
        /// literal would need escaped.
        /// </summary>
        public static readonly Character _39_Apostrophe = new(39);
        public static readonly Character _40_OpenParenthesis = new(40);
        public static readonly Character _41_CloseParenthesis = new(41);
        public static readonly Character _42_Asterisk = new(42);
        public static readonly Character _43_Plus = new(43);
        public static readonly Character _44_Comma = new(44);
        public static readonly Character _45_Hyphen = new(45);
        public static readonly Character _46_Period = new(46);
        /// <summary>
        /// The slash is 47, one below the first digit, so a digit test of 48 &lt;= (int)c &lt;= 57
        /// excludes it.
        /// </summary>
        public static readonly Character _47_Slash = new(47);
        #endregion

        #region Digits (48–57)
        /// <summary>
        /// Digit codes run consecutively from 48. A digit's numeric value is therefore its code
        /// minus 48: _55_7 - _48_0 gives 7 through the int conversion.
        /// </summary>
        public static readonly Character _48_0 = new(48);
        /// <summary>
        /// The digit entries continue with consecutive codes, so each field's number equals 48 plus
        /// the digit it names.
        /// </summary>
        public static readonly Character _49_1 = new(49);
        public static readonly Character _50_2 = new(50);
        public static readonly Character _51_3 = new(51);
        public static readonly Character _52_4 = new(52);
        public static readonly Character _53_5 = new(53);
        public static readonly Character _54_6 = new(54);
        public static readonly Character _55_7 = new(55);
        public static readonly Character _56_8 = new(56);
        /// <summary>
        /// The nine is the highest digit. Through the int conversion, (int)_57_9 - (int)_48_0 gives
        /// 57 - 48 = 9.
        /// </summary>
        public static readonly Character _57_9 = new(57);
        #endregion

        #region More punctuation (58–64)
        /// <summary>
        /// The colon is 58, immediately after the nine, so any code just past the digit range is
        /// punctuation rather than a letter.
        /// </summary>
        public static readonly Character _58_Colon = new(58);
        public static readonly Character _59_Semicolon = new(59);
        public static readonly Character _60_LessThan = new(60);
        public static readonly Character _61_Equals = new(61);
        public static readonly Character _62_GreaterThan = new(62);
        public static readonly Character _63_QuestionMark = new(63);
        /// <summary>
        /// The at sign is 64, one below the first uppercase letter, so an uppercase test of 65
        /// &lt;= (int)c &lt;= 90 excludes it.
        /// </summary>
        public static readonly Character _64_AtSign = new(64);
        #endregion

        #region Uppercase Latin letters (65–90)
        /// <summary>
        /// Uppercase and lowercase letters differ by exactly 32, the 0x20 bit. For example, _65_A +
        /// 32 gives 97, which is _97_a.
        /// </summary>
        public static readonly Character _65_A = new(65);
        /// <summary>
        /// Uppercase entries run consecutively, so a letter's position in the alphabet is (int)c -
        /// 65, giving 1 for B.
        /// </summary>
        public static readonly Character _66_B = new(66);
        public static readonly Character _67_C = new(67);
        public static readonly Character _68_D = new(68);
        public static readonly Character _69_E = new(69);
        public static readonly Character _70_F = new(70);
        public static readonly Character _71_G = new(71);
        public static readonly Character _72_H = new(72);
        public static readonly Character _73_I = new(73);
        public static readonly Character _74_J = new(74);
        public static readonly Character _75_K = new(75);
        public static readonly Character _76_L = new(76);
        public static readonly Character _77_M = new(77);
        public static readonly Character _78_N = new(78);
        public static readonly Character _79_O = new(79);
        public static readonly Character _80_P = new(80);
        public static readonly Character _81_Q = new(81);
        public static readonly Character _82_R = new(82);
        public static readonly Character _83_S = new(83);
        public static readonly Character _84_T = new(84);
        public static readonly Character _85_U = new(85);
        public static readonly Character _86_V = new(86);
        public static readonly Character _87_W = new(87);
        public static readonly Character _88_X = new(88);
        public static readonly Character _89_Y = new(89);
        /// <summary>
        /// The letter Z is 90, and (int)_90_Z - (int)_65_A gives 25, which confirms 26 consecutive
        /// uppercase codes.
        /// </summary>
        public static readonly Character _90_Z = new(90);
        #endregion

        #region Symbols (91–96)
        /// <summary>
        /// The open bracket is 91, right after Z. Setting the 0x20 bit on it gives 123, the open
        /// brace, not a letter.
        /// </summary>
        public static readonly Character _91_OpenBracket = new(91);
        /// <summary>
        /// The backslash is 92. Its ToString result is a one-character string containing a single
        /// backslash.
        /// </summary>
        public static readonly Character _92_Backslash = new(92);
        public static readonly Character _93_CloseBracket = new(93);
        public static readonly Character _94_Caret = new(94);
        public static readonly Character _95_Underscore = new(95);
        /// <summary>
        /// The grave accent is 96, one below the first lowercase letter, so a lowercase test of 97
        /// &lt;= (int)c &lt;= 122 excludes it.
        /// </summary>
        public static readonly Character _96_GraveAccent = new(96);
        #endregion

        #region Lowercase letters (97–122)
        /// <summary>
        /// Lowercase codes equal the uppercase codes plus 32. Clearing the 0x20 bit maps a
        /// lowercase letter back to uppercase, but only within 97 to 122.
        /// </summary>
        public static readonly Character _97_a = new(97);
        /// <summary>
        /// Lowercase entries run consecutively from 97, so (int)_98_b - 97 gives 1, matching the
        /// uppercase position of B.
        /// </summary>
        public static readonly Character _98_b = new(98);
        public static readonly Character _99_c = new(99);
        public static readonly Character _100_d = new(100);
        public static readonly Character _101_e = new(101);
        public static readonly Character _102_f = new(102);
        public static readonly Character _103_g = new(103);
        public static readonly Character _104_h = new(104);
        public static readonly Character _105_i = new(105);
        public static readonly Character _106_j = new(106);
        public static readonly Character _107_k = new(107);
        public static readonly Character _108_l = new(108);
        public static readonly Character _109_m = new(109);
        public static readonly Character _110_n = new(110);
        public static readonly Character _111_o = new(111);
        public static readonly Character _112_p = new(112);
        public static readonly Character _113_q = new(113);
        public static readonly Character _114_r = new(114);
        public static readonly Character _115_s = new(115);
        public static readonly Character _116_t = new(116);
        public static readonly Character _117_u = new(117);
        public static readonly Character _118_v = new(118);
        public static readonly Character _119_w = new(119);
        public static readonly Character _120_x = new(120);
        public static readonly Character _121_y = new(121);
        /// <summary>
        /// The letter z is 122. Clearing the 0x20 bit gives 122 &amp; ~32 = 90, which is _90_Z.
        /// </summary>
        public static readonly Character _122_z = new(122);
        #endregion

        #region Final symbols (123–126)
        /// <summary>
        /// The open brace is 123. Clearing the 0x20 bit gives 91, the open bracket, so that bit
        /// trick is only a case mapping inside the letter ranges.
        /// </summary>
        public static readonly Character _123_OpenBrace = new(123);
        public static readonly Character _124_Pipe = new(124);
        public static readonly Character _125_CloseBrace = new(125);
        /// <summary>
        /// The tilde is 126, the last printable code. Everything from 32 to here is a single
        /// contiguous range.
        /// </summary>
        public static readonly Character _126_Tilde = new(126);
        #endregion

        #region DEL Character (127)
        /// <summary>
        /// DEL is 127, the largest 7-bit code. Every entry after it has the 0x80 bit set, so (int)c
        /// &gt;= 128 separates the extended entries from the ASCII ones.
        /// </summary>
        public static readonly Character _127_DEL = new(127);
        #endregion

        #region Extended ANSI entries (128-255)
        // 128–159: Windows-1252 control-range replacements
        public static readonly Character _128_Euro = new(128);
        /// <summary>
        /// The entries from 129 to 159 are built the same way as all the others. Their byte and int
        /// forms are exactly their codes, whatever their names say.
        /// </summary>
        public static readonly Character _129_Undefined129 = new(129);
        public static readonly Character _130_LowSingleQuote = new(130);
        public static readonly Character _131_Florin = new(131);
        public static readonly Character _132_LowDoubleQuote = new(132);
        public static readonly Character _133_Ellipsis = new(133);
        public static readonly Character _134_Dagger = new(134);
        public static readonly Character _135_DoubleDagger = new(135);
        public static readonly Character _136_Circumflex = new(136);
        public static readonly Character _137_PerMille = new(137);
        public static readonly Character _138_S_Caron = new(138);
        public static readonly Character _139_LessThanSign = new(139);
        public static readonly Character _140_OE_Ligature = new(140);
        public static readonly Character _141_Undefined141 = new(141);
        public static readonly Character _142_Z_Caron = new(142);
        public static readonly Character _143_Undefined143 = new(143);
        public static readonly Character _144_Undefined144 = new(144);
        public static readonly Character _145_LeftSingleQuote = new(145);
        public static readonly Character _146_RightSingleQuote = new(146);
        public static readonly Character _147_LeftDoubleQuote = new(147);
        public static readonly Character _148_RightDoubleQuote = new(148);
        public static readonly Character _149_Bullet = new(149);
        public static readonly Character _150_EnDash = new(150);
        /// <summary>
        /// The em dash is 151. Its byte form is 151, but its char form comes from the code page
        /// 1252 decoding rather than from the value 151 itself.
        /// </summary>
        public static readonly Character _151_EmDash = new(151);
        public static readonly Character _152_SmallTilde = new(152);
        public static readonly Character _153_Trademark = new(153);
        public static readonly Character _154_s_Caron = new(154);
        public static readonly Character _155_GreaterThanSign = new(155);
        public static readonly Character _156_oe_Ligature = new(156);
        public static readonly Character _157_Undefined157 = new(157);
        public static readonly Character _158_z_Caron = new(158);
        /// <summary>
        /// Code 159 ends the 128 to 159 block. The next entry starts the range where the decoded
        /// char has the same number as the byte.
        /// </summary>
        public static readonly Character _159_Y_Diaeresis = new(159);

        // 160–255: standard Latin-1 supplement
        public static readonly Character _160_NBSP = new(160);
        public static readonly Character _161_InvertedExclamation = new(161);
        public static readonly Character _162_Cent = new(162);
        public static readonly Character _163_Pound = new(163);
        public static readonly Character _164_Currency = new(164);
        public static readonly Character _165_Yen = new(165);
        public static readonly Character _166_BrokenBar = new(166);
        public static readonly Character _167_Section = new(167);
        public static readonly Character _168_Diaeresis = new(168);
        public static readonly Character _169_Copyright = new(169);
        public static readonly Character _170_FeminineOrdinal = new(170);
        public static readonly Character _171_LeftGuillemet = new(171);
        public static readonly Character _172_NotSign = new(172);
        public static readonly Character _173_SoftHyphen = new(173);
        public static readonly Character _174_Registered = new(174);
        public static readonly Character _175_Macron = new(175);
        public static readonly Character _176_Degree = new(176);
        public static readonly Character _177_PlusMinus = new(177);
        public static readonly Character _178_SuperscriptTwo = new(178);
        public static readonly Character _179_SuperscriptThree = new(179);
        public static readonly Character _180_AcuteAccent = new(180);
        public static readonly Character _181_Micro = new(181);
        public static readonly Character _182_Pilcrow = new(182);
        public static readonly Character _183_MiddleDot = new(183);
        public static readonly Character _184_Cedilla = new(184);
        public static readonly Character _185_SuperscriptOne = new(185);
        public static readonly Character _186_MasculineOrdinal = new(186);
        public static readonly Character _187_RightGuillemet = new(187);
        public static readonly Character _188_FractionOneQuarter = new(188);
        public static readonly Character _189_FractionOneHalf = new(189);
        public static readonly Character _190_FractionThreeQuarters = new(190);
        public static readonly Character _191_InvertedQuestion = new(191);
        /// <summary>
        /// Accented uppercase letters pair with lowercase ones 32 higher, as ASCII letters do:
        /// (int)_192_A_Grave + 32 gives 224, which is _224_a_Grave.
        /// </summary>
        public static readonly Character _192_A_Grave = new(192);
        public static readonly Character _193_A_Acute = new(193);
        public static readonly Character _194_A_Circumflex = new(194);
        public static readonly Character _195_A_Tilde = new(195);
        public static readonly Character _196_A_Diaeresis = new(196);
        public static readonly Character _197_A_Ring = new(197);
        public static readonly Character _198_AE = new(198);
        public static readonly Character _199_C_Cedilla = new(199);
        public static readonly Character _200_E_Grave = new(200);
        public static readonly Character _201_E_Acute = new(201);
        public static readonly Character _202_E_Circumflex = new(202);
        public static readonly Character _203_E_Diaeresis = new(203);
        public static readonly Character _204_I_Grave = new(204);
        public static readonly Character _205_I_Acute = new(205);
        public static readonly Character _206_I_Circumflex = new(206);
        public static readonly Character _207_I_Diaeresis = new(207);
        public static readonly Character _208_ETH = new(208);
        public static readonly Character _209_N_Tilde = new(209);
        public static readonly Character _210_O_Grave = new(210);
        public static readonly Character _211_O_Acute = new(211);
        public static readonly Character _212_O_Circumflex = new(212);
        public static readonly Character _213_O_Tilde = new(213);
        public static readonly Character _214_O_Diaeresis = new(214);
        /// <summary>
        /// The multiply sign breaks the plus-32 pairing inside the accented range: 215 + 32 gives
        /// 247, the divide sign, not a letter.
        /// </summary>
        public static readonly Character _215_Multiply = new(215);
        public static readonly Character _216_O_Slash = new(216);
        public static readonly Character _217_U_Grave = new(217);
        public static readonly Character _218_U_Acute = new(218);
        public static readonly Character _219_U_Circumflex = new(219);
        public static readonly Character _220_U_Diaeresis = new(220);
        public static readonly Character _221_Y_Acute = new(221);
        public static readonly Character _222_THORN = new(222);
        /// <summary>
        /// Sharp s has no partner 32 below it here. Adding 32 gives 255, the y with diaeresis, so
        /// the plus-32 rule does not make a case pair for this code.
        /// </summary>
        public static readonly Character _223_SharpS = new(223); // ß
        public static readonly Character _224_a_Grave = new(224);
        public static readonly Character _225_a_Acute = new(225);
        public static readonly Character _226_a_Circumflex = new(226);
        public static readonly Character _227_a_Tilde = new(227);
        public static readonly Character _228_a_Diaeresis = new(228);
        public static readonly Character _229_a_Ring = new(229);
        public static readonly Character _230_ae = new(230);
        public static readonly Character _231_c_Cedilla = new(231);
        public static readonly Character _232_e_Grave = new(232);
        public static readonly Character _233_e_Acute = new(233);
        public static readonly Character _234_e_Circumflex = new(234);
        public static readonly Character _235_e_Diaeresis = new(235);
        public static readonly Character _236_i_Grave = new(236);
        public static readonly Character _237_i_Acute = new(237);
        public static readonly Character _238_i_Circumflex = new(238);
        public static readonly Character _239_i_Diaeresis = new(239);
        /// <summary>
        /// The lowercase eth is 240, and (int)_240_eth - 32 gives 208, which is _208_ETH. The
        /// uppercase and lowercase thorn entries at 222 and 254 follow the same plus-32 pattern.
        /// </summary>
        public static readonly Character _240_eth = new(240);
        public static readonly Character _241_n_Tilde = new(241);
        public static readonly Character _242_o_Grave = new(242);
        public static readonly Character _243_o_Acute = new(243);
        public static readonly Character _244_o_Circumflex = new(244);
        public static readonly Character _245_o_Tilde = new(245);
        public static readonly Character _246_o_Diaeresis = new(246);
        /// <summary>
        /// The divide sign is 247, the lowercase counterpart position of the multiply sign at 215.
        /// Like the multiply sign, it must be skipped by any plus-32 or minus-32 letter mapping.
        /// </summary>
        public static readonly Character _247_Divide = new(247);
        public static readonly Character _248_o_Slash = new(248);
        public static readonly Character _249_u_Grave = new(249);
        public static readonly Character _250_u_Acute = new(250);
        public static readonly Character _251_u_Circumflex = new(251);
        public static readonly Character _252_u_Diaeresis = new(252);
        public static readonly Character _253_y_Acute = new(253);
        public static readonly Character _254_thorn = new(254);
        /// <summary>
        /// The value 255 is the largest a byte holds, so this entry closes the table. No further
        /// constructor argument could compile as a constant byte.
        /// </summary>
        public static readonly Character _255_y_Diaeresis = new(255);
        #endregion
        /// <summary>
        /// This is a readonly struct holding a single byte. Copies are cheap, and no instance can
        /// change after construction.
        /// </summary>
        public readonly struct Character
        {
            /// <summary>
            /// Value is the only state. Every conversion below is derived from it, so the byte is
            /// the single source of truth.
            /// </summary>
            public byte Value { get; }
            /// <summary>
            /// The constructor is public, so callers can create a Character for any byte, not only
            /// the named fields. Nothing checks that a value has a name here.
            /// </summary>
            public Character(byte value) => Value = value;
            /// <summary>
            /// ToString goes through the implicit char conversion, so _65_A.ToString() returns "A".
            /// String interpolation of any entry produces the code page 1252 character, not the
            /// numeric code. Use the int or byte conversion when the number itself is wanted.
            /// </summary>
            public override string ToString() => ((char)this).ToString();
            /// <summary>
            /// This conversion is implicit and can never fail, because every byte has a character in
            /// Windows-1252, the code page the fields are named after: codes 128 to 159 give their
            /// named symbols (128 the euro sign), the others the same code as Latin-1.
            /// </summary>
            public static implicit operator char(Character c) => System.Text.Encoding.GetEncoding(1252).GetChars(new[] { c.Value })[0];
            /// <summary>
            /// The byte form is the one to use when writing raw buffers or streams. It returns
            /// Value unchanged for every code from 0 to 255.
            /// </summary>
            public static implicit operator byte(Character c) => c.Value;
            /// <summary>
            /// The int conversion is what lets arithmetic and comparison work directly, for example
            /// _97_a - _65_A giving 32. Results can leave the range 0 to 255, and nothing converts
            /// them back to Character.
            /// </summary>
            public static implicit operator int(Character c) => c.Value;

        }
    }
}
