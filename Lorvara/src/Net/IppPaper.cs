using System;
using System.Collections.Specialized;
using System.Linq;

namespace Lorvara.Net
{
    /// <summary>
    ///  Has all the well-known media size keyword values.
    /// </summary>
    /// <remarks>
    ///  Links to source: https://www.pwg.org/ipp/ippmedia.html (older, good overview)
    ///  https://ftp.pwg.org/pub/pwg/candidates/cs-ippmedia20-20130510-5100.2.pdf (newer?)
    /// </remarks>
    public static class IppPaper
    {
        /// <summary>
        /// 3x5 in
        /// </summary>
        public const string NA_3X5 = "na_index-3x5_3x5in";

        /// <summary>
        /// 4x6 in
        /// </summary>
        public const string NA_4X6 = "na_index-4x6_4x6in";

        /// <summary>
        /// 5x7 in
        /// </summary>
        public const string NA_5X7 = "na_5x7_5x7in";

        /// <summary>
        /// 5x8 in
        /// </summary>
        public const string NA_5X8 = "na_index-5x8_5x8in";

        /// <summary>
        /// 6x8 in
        /// </summary>
        public const string NA_6X8 = "na_index-4x6-ext_6x8in";

        /// <summary>
        /// 6x9 in
        /// </summary>
        public const string NA_6X9 = "na_6x9_6x9in";

        /// <summary>
        /// 7x9 in
        /// </summary>
        public const string NA_7X9 = "na_7x9_7x9in";

        /// <summary>
        /// 8x10 in
        /// </summary>
        public const string NA_8X10 = "na_govt-letter_8x10in";

        /// <summary>
        /// 8x13 in
        /// </summary>
        public const string NA_8X13 = "na_govt-legal_8x13in";

        /// <summary>
        /// 8.94x14 in
        /// </summary>
        public const string NA_8_94X14 = "na_super-a_8.94x14in";

        /// <summary>
        /// 9x11 in
        /// </summary>
        public const string NA_9X11 = "na_9x11_9x11in";

        /// <summary>
        /// 9x12 in
        /// </summary>
        public const string NA_9X12 = "na_arch-a_9x12in";

        /// <summary>
        /// 10x11 in
        /// </summary>
        public const string NA_10X11 = "na_10x11_10x11in";

        /// <summary>
        /// 11x12 in
        /// </summary>
        public const string NA_11X12 = "na_11x12_11x12in";

        /// <summary>
        /// 11x14 in
        /// </summary>
        public const string NA_11X14 = "na_edp_11x14in";

        /// <summary>
        /// 11x15 in
        /// </summary>
        public const string NA_11X15 = "na_11x15_11x15in";

        /// <summary>
        /// 11x17 in
        /// </summary>
        public const string NA_11X17 = "na_ledger_11x17in";

        /// <summary>
        /// 12x14 in
        /// </summary>
        public const string NA_12X14 = "na_eur-edp_12x14in";

        /// <summary>
        /// 12x18 in
        /// </summary>
        public const string NA_12X18 = "na_arch-b_12x18in";

        /// <summary>
        /// 12x19 in
        /// </summary>
        public const string NA_12X19 = "na_12x19_12x19in";

        /// <summary>
        /// 12x19.17 in
        /// </summary>
        public const string NA_12X19_17 = "na_b-plus_12x19.17in";

        /// <summary>
        /// 13x19 in
        /// </summary>
        public const string NA_13X19 = "na_super-b_13x19in";

        /// <summary>
        /// 17x22 in
        /// </summary>
        public const string NA_17X22 = "na_c_17x22in";

        /// <summary>
        /// 18x24 in
        /// </summary>
        public const string NA_18X24 = "na_arch-c_18x24in";

        /// <summary>
        /// 22x34 in
        /// </summary>
        public const string NA_22X34 = "na_d_22x34in";

        /// <summary>
        /// 24x36 in
        /// </summary>
        public const string NA_24X36 = "na_arch-d_24x36in";

        /// <summary>
        /// 28x40 in
        /// </summary>
        public const string NA_28X40 = "asme_f_28x40in";

        /// <summary>
        /// 30x42 in
        /// </summary>
        public const string NA_30X42 = "na_wide-format_30x42in";

        /// <summary>
        /// 34x44 in
        /// </summary>
        public const string NA_34X44 = "na_e_34x44in";

        /// <summary>
        /// 36x48 in
        /// </summary>
        public const string NA_36X48 = "na_arch-e_36x48in";

        /// <summary>
        /// 44x68 in
        /// </summary>
        public const string NA_44X68 = "na_f_44x68in";

        /// <summary>
        /// 10x13 in
        /// </summary>
        public const string NA_10X13_ENVELOPE = "na_10x13_10x13in";

        /// <summary>
        /// 10x14 in
        /// </summary>
        public const string NA_10X14_ENVELOPE = "na_10x14_10x14in";

        /// <summary>
        /// 10x15 in
        /// </summary>
        public const string NA_10X15_ENVELOPE = "na_10x15_10x15in";

        /// <summary>
        /// 3.625x6.5 in
        /// </summary>
        public const string NA_PERSONAL_ENVELOPE = "na_personal_3.625x6.5in";

        /// <summary>
        /// 3.875x7.5 in
        /// </summary>
        public const string NA_MONARCH_ENVELOPE = "na_monarch_3.875x7.5in";

        /// <summary>
        /// 3.875x8.875 in
        /// </summary>
        public const string NA_NUMBER9_ENVELOPE = "na_number-9_3.875x8.875in";

        /// <summary>
        /// 4.125x9.5 in
        /// </summary>
        public const string NA_NUMBER10_ENVELOPE = "na_number-10_4.125x9.5in";

        /// <summary>
        /// 4.5x10.375 in
        /// </summary>
        public const string NA_NUMBER11_ENVELOPE = "na_number-11_4.5x10.375in";

        /// <summary>
        /// 4.75x11 in
        /// </summary>
        public const string NA_NUMBER12_ENVELOPE = "na_number-12_4.75x11in";

        /// <summary>
        /// 5x11.5 in
        /// </summary>
        public const string NA_NUMBER14_ENVELOPE = "na_number-14_5x11.5in";

        /// <summary>
        /// 4.375x5.75 in
        /// </summary>
        public const string NA_A2_ENVELOPE = "na_a2_4.375x5.75in";

        /// <summary>
        /// 6.5x9.5 in
        /// </summary>
        public const string NA_C5_ENVELOPE = "na_c5_6.5x9.5in";

        /// <summary>
        /// 7.25x10.5 in
        /// </summary>
        public const string NA_US_EXECUTIVE = "na_executive_7.25x10.5in";

        /// <summary>
        /// 8.5x11 in
        /// </summary>
        public const string NA_US_LETTER = "na_letter_8.5x11in";

        /// <summary>
        /// 8.5x12.69 in
        /// </summary>
        public const string NA_US_LETTER_PLUS = "na_letter-plus_8.5x12.69in";

        /// <summary>
        /// 9.5x12 in
        /// </summary>
        public const string NA_US_LETTER_EXTRA = "na_letter-extra_9.5x12in";

        /// <summary>
        /// 8.5x14 in
        /// </summary>
        public const string NA_US_LEGAL = "na_legal_8.5x14in";

        /// <summary>
        /// 9.5x15 in
        /// </summary>
        public const string NA_US_LEGAL_EXTRA = "na_legal-extra_9.5x15in";

        /// <summary>
        /// 11x14.875 in
        /// </summary>
        public const string NA_US_FANFOLD = "na_fanfold-us_11x14.875in";

        /// <summary>
        /// 5.5x8.5 in
        /// </summary>
        public const string NA_STATEMENT = "na_invoice_5.5x8.5in";

        /// <summary>
        /// 8.5x10.83 in
        /// </summary>
        public const string NA_QUARTO = "na_quarto_8.5x10.83in";

        /// <summary>
        /// 8.5x13.4 in
        /// </summary>
        public const string NA_OFICIO = "na_oficio_8.5x13.4in";

        /// <summary>
        /// 8.5x13 in
        /// </summary>
        public const string NA_FOOLSCAP = "na_foolscap_8.5x13in";

        /// <summary>
        /// 8.5x12 in
        /// </summary>
        public const string NA_EUROPEAN_FANFOLD = "na_fanfold-eur_8.5x12in";

        /// <summary>
        /// 26x37 mm
        /// </summary>
        public const string ISO_A10 = "iso_a10_26x37mm";

        /// <summary>
        /// 37x52 mm
        /// </summary>
        public const string ISO_A9 = "iso_a9_37x52mm";

        /// <summary>
        /// 52x74 mm
        /// </summary>
        public const string ISO_A8 = "iso_a8_52x74mm";

        /// <summary>
        /// 74x105 mm
        /// </summary>
        public const string ISO_A7 = "iso_a7_74x105mm";

        /// <summary>
        /// 105x148 mm
        /// </summary>
        public const string ISO_A6 = "iso_a6_105x148mm";

        /// <summary>
        /// 148x210 mm
        /// </summary>
        public const string ISO_A5 = "iso_a5_148x210mm";

        /// <summary>
        /// 174x235 mm
        /// </summary>
        public const string ISO_A5_EXTRA = "iso_a5-extra_174x235mm";

        /// <summary>
        /// 210x297 mm
        /// </summary>
        public const string ISO_A4 = "iso_a4_210x297mm";

        /// <summary>
        /// 225x297 mm
        /// </summary>
        public const string ISO_A4_TAB = "iso_a4-tab_225x297mm";

        /// <summary>
        /// 235.5x322.3 mm
        /// </summary>
        public const string ISO_A4_EXTRA = "iso_a4-extra_235.5x322.3mm";

        /// <summary>
        /// 297x630 mm
        /// </summary>
        public const string ISO_A4X3 = "iso_a4x3_297x630mm";

        /// <summary>
        /// 297x841 mm
        /// </summary>
        public const string ISO_A4X4 = "iso_a4x4_297x841mm";

        /// <summary>
        /// 297x1051 mm
        /// </summary>
        public const string ISO_A4X5 = "iso_a4x5_297x1051mm";

        /// <summary>
        /// 297x1261 mm
        /// </summary>
        public const string ISO_A4X6 = "iso_a4x6_297x1261mm";

        /// <summary>
        /// 297x1471 mm
        /// </summary>
        public const string ISO_A4X7 = "iso_a4x7_297x1471mm";

        /// <summary>
        /// 297x1682 mm
        /// </summary>
        public const string ISO_A4X8 = "iso_a4x8_297x1682mm";

        /// <summary>
        /// 297x1892 mm
        /// </summary>
        public const string ISO_A4X9 = "iso_a4x9_297x1892mm";

        /// <summary>
        /// 297x420 mm
        /// </summary>
        public const string ISO_A3 = "iso_a3_297x420mm";

        /// <summary>
        /// 322x445 mm
        /// </summary>
        public const string ISO_A3_EXTRA = "iso_a3-extra_322x445mm";

        /// <summary>
        /// 420x891 mm
        /// </summary>
        public const string ISO_A3X3 = "iso_a3x3_420x891mm";

        /// <summary>
        /// 420x1189 mm
        /// </summary>
        public const string ISO_A3X4 = "iso_a3x4_420x1189mm";

        /// <summary>
        /// 420x1486 mm
        /// </summary>
        public const string ISO_A3X5 = "iso_a3x5_420x1486mm";

        /// <summary>
        /// 420x1783 mm
        /// </summary>
        public const string ISO_A3X6 = "iso_a3x6_420x1783mm";

        /// <summary>
        /// 420x2080 mm
        /// </summary>
        public const string ISO_A3X7 = "iso_a3x7_420x2080mm";

        /// <summary>
        /// 420x594 mm
        /// </summary>
        public const string ISO_A2 = "iso_a2_420x594mm";

        /// <summary>
        /// 594x1261 mm
        /// </summary>
        public const string ISO_A2X3 = "iso_a2x3_594x1261mm";

        /// <summary>
        /// 594x1682 mm
        /// </summary>
        public const string ISO_A2X4 = "iso_a2x4_594x1682mm";

        /// <summary>
        /// 594x2102 mm
        /// </summary>
        public const string ISO_A2X5 = "iso_a2x5_594x2102mm";

        /// <summary>
        /// 594x841 mm
        /// </summary>
        public const string ISO_A1 = "iso_a1_594x841mm";

        /// <summary>
        /// 841x1783 mm
        /// </summary>
        public const string ISO_A1X3 = "iso_a1x3_841x1783mm";

        /// <summary>
        /// 841x2378 mm
        /// </summary>
        public const string ISO_A1X4 = "iso_a1x4_841x2378mm";

        /// <summary>
        /// 841x1189 mm
        /// </summary>
        public const string ISO_A0 = "iso_a0_841x1189mm";

        /// <summary>
        /// 1189x1682 mm
        /// </summary>
        public const string ISO_A0X2 = "iso_2a0_1189x1682mm";

        /// <summary>
        /// 1189x2523 mm
        /// </summary>
        public const string ISO_A0X3 = "iso_a0x3_1189x2523mm";

        /// <summary>
        /// 31x44 mm
        /// </summary>
        public const string ISO_B10 = "iso_b10_31x44mm";

        /// <summary>
        /// 44x62 mm
        /// </summary>
        public const string ISO_B9 = "iso_b9_44x62mm";

        /// <summary>
        /// 62x88 mm
        /// </summary>
        public const string ISO_B8 = "iso_b8_62x88mm";

        /// <summary>
        /// 88x125 mm
        /// </summary>
        public const string ISO_B7 = "iso_b7_88x125mm";

        /// <summary>
        /// 125x176 mm
        /// </summary>
        public const string ISO_B6_ENVELOPE = "iso_b6_125x176mm";

        /// <summary>
        /// 125x324 mm
        /// </summary>
        public const string ISO_B6C4_ENVELOPE = "iso_b6c4_125x324mm";

        /// <summary>
        /// 176x250 mm
        /// </summary>
        public const string ISO_B5_ENVELOPE = "iso_b5_176x250mm";

        /// <summary>
        /// 201x276 mm
        /// </summary>
        public const string ISO_B5_EXTRA = "iso_b5-extra_201x276mm";

        /// <summary>
        /// 250x353 mm
        /// </summary>
        public const string ISO_B4_ENVELOPE = "iso_b4_250x353mm";

        /// <summary>
        /// 353x500 mm
        /// </summary>
        public const string ISO_B3 = "iso_b3_353x500mm";

        /// <summary>
        /// 500x707 mm
        /// </summary>
        public const string ISO_B2 = "iso_b2_500x707mm";

        /// <summary>
        /// 707x1000 mm
        /// </summary>
        public const string ISO_B1 = "iso_b1_707x1000mm";

        /// <summary>
        /// 1000x1414 mm
        /// </summary>
        public const string ISO_B0 = "iso_b0_1000x1414mm";

        /// <summary>
        /// 28x40 mm
        /// </summary>
        public const string ISO_C10_ENVELOPE = "iso_c10_28x40mm";

        /// <summary>
        /// 40x57 mm
        /// </summary>
        public const string ISO_C9_ENVELOPE = "iso_c9_40x57mm";

        /// <summary>
        /// 57x81 mm
        /// </summary>
        public const string ISO_C8_ENVELOPE = "iso_c8_57x81mm";

        /// <summary>
        /// 81x114 mm
        /// </summary>
        public const string ISO_C7_ENVELOPE = "iso_c7_81x114mm";

        /// <summary>
        /// 81x162 mm
        /// </summary>
        public const string ISO_C7C6_ENVELOPE = "iso_c7c6_81x162mm";

        /// <summary>
        /// 114x162 mm
        /// </summary>
        public const string ISO_C6_ENVELOPE = "iso_c6_114x162mm";

        /// <summary>
        /// 114x229 mm
        /// </summary>
        public const string ISO_C6C5_ENVELOPE = "iso_c6c5_114x229mm";

        /// <summary>
        /// 162x229 mm
        /// </summary>
        public const string ISO_C5_ENVELOPE = "iso_c5_162x229mm";

        /// <summary>
        /// 229x324 mm
        /// </summary>
        public const string ISO_C4_ENVELOPE = "iso_c4_229x324mm";

        /// <summary>
        /// 324x458 mm
        /// </summary>
        public const string ISO_C3_ENVELOPE = "iso_c3_324x458mm";

        /// <summary>
        /// 458x648 mm
        /// </summary>
        public const string ISO_C2_ENVELOPE = "iso_c2_458x648mm";

        /// <summary>
        /// 648x917 mm
        /// </summary>
        public const string ISO_C1_ENVELOPE = "iso_c1_648x917mm";

        /// <summary>
        /// 917x1297 mm
        /// </summary>
        public const string ISO_C0_ENVELOPE = "iso_c0_917x1297mm";

        /// <summary>
        /// 110x220 mm
        /// </summary>
        public const string ISO_DL_ENVELOPE = "iso_dl_110x220mm";

        /// <summary>
        /// 215x305 mm
        /// </summary>
        public const string ISO_RA4 = "iso_ra4_215x305mm";

        /// <summary>
        /// 225x320 mm
        /// </summary>
        public const string ISO_SRA4 = "iso_sra4_225x320mm";

        /// <summary>
        /// 305x430 mm
        /// </summary>
        public const string ISO_RA3 = "iso_ra3_305x430mm";

        /// <summary>
        /// 320x450 mm
        /// </summary>
        public const string ISO_SRA3 = "iso_sra3_320x450mm";

        /// <summary>
        /// 430x610 mm
        /// </summary>
        public const string ISO_RA2 = "iso_ra2_430x610mm";

        /// <summary>
        /// 450x640 mm
        /// </summary>
        public const string ISO_SRA2 = "iso_sra2_450x640mm";

        /// <summary>
        /// 610x860 mm
        /// </summary>
        public const string ISO_RA1 = "iso_ra1_610x860mm";

        /// <summary>
        /// 640x900 mm
        /// </summary>
        public const string ISO_SRA1 = "iso_sra1_640x900mm";

        /// <summary>
        /// 860x1220 mm
        /// </summary>
        public const string ISO_RA0 = "iso_ra0_860x1220mm";

        /// <summary>
        /// 900x1280 mm
        /// </summary>
        public const string ISO_SRA0 = "iso_sra0_900x1280mm";

        /// <summary>
        /// 100x150 mm
        /// </summary>
        public const string OM_100X150 = "om_small-photo_100x150mm";

        /// <summary>
        /// 100x200 mm
        /// </summary>
        public const string OM_100X200 = "om_wide-photo_100x200mm";

        /// <summary>
        /// 130x180 mm
        /// </summary>
        public const string OM_130X180 = "om_medium-photo_130x180mm";

        /// <summary>
        /// 200x300 mm
        /// </summary>
        public const string OM_200X300 = "om_large-photo_200x300mm";

        /// <summary>
        /// 110x230 mm
        /// </summary>
        public const string OM_ITALIAN_ENVELOPE = "om_italian_110x230mm";

        /// <summary>
        /// 114x229 mm
        /// </summary>
        public const string OM_POSTFIX_ENVELOPE = "om_postfix_114x229mm";

        /// <summary>
        /// 210x330 mm
        /// </summary>
        public const string OM_FOLIO = "om_folio_210x330mm";

        /// <summary>
        /// 215x315 mm
        /// </summary>
        public const string OM_FOLIO_SPECIAL = "om_folio-sp_215x315mm";

        /// <summary>
        /// 220x220 mm
        /// </summary>
        public const string OM_INVITATION_ENVELOPE = "om_invite_220x220mm";

        /// <summary>
        /// 32x45 mm
        /// </summary>
        public const string JIS_B10 = "jis_b10_32x45mm";

        /// <summary>
        /// 45x64 mm
        /// </summary>
        public const string JIS_B9 = "jis_b9_45x64mm";

        /// <summary>
        /// 64x91 mm
        /// </summary>
        public const string JIS_B8 = "jis_b8_64x91mm";

        /// <summary>
        /// 91x128 mm
        /// </summary>
        public const string JIS_B7 = "jis_b7_91x128mm";

        /// <summary>
        /// 128x182 mm
        /// </summary>
        public const string JIS_B6 = "jis_b6_128x182mm";

        /// <summary>
        /// 182x257 mm
        /// </summary>
        public const string JIS_B5 = "jis_b5_182x257mm";

        /// <summary>
        /// 257x364 mm
        /// </summary>
        public const string JIS_B4 = "jis_b4_257x364mm";

        /// <summary>
        /// 364x515 mm
        /// </summary>
        public const string JIS_B3 = "jis_b3_364x515mm";

        /// <summary>
        /// 515x728 mm
        /// </summary>
        public const string JIS_B2 = "jis_b2_515x728mm";

        /// <summary>
        /// 728x1030 mm
        /// </summary>
        public const string JIS_B1 = "jis_b1_728x1030mm";

        /// <summary>
        /// 1030x1456 mm
        /// </summary>
        public const string JIS_B0 = "jis_b0_1030x1456mm";

        /// <summary>
        /// 216x330 mm
        /// </summary>
        public const string JIS_EXECUTIVE = "jis_exec_216x330mm";

        /// <summary>
        /// 240x332 mm
        /// </summary>
        public const string JIS_KAKUGATA2_ENVELOPE = "jpn_kaku2_240x332mm";

        /// <summary>
        /// 216x277 mm
        /// </summary>
        public const string JIS_KAKUGATA3_ENVELOPE = "jpn_kaku3_216x277mm";

        /// <summary>
        /// 197x267 mm
        /// </summary>
        public const string JIS_KAKUGATA4_ENVELOPE = "jpn_kaku4_197x267mm";

        /// <summary>
        /// 190x240 mm
        /// </summary>
        public const string JIS_KAKUGATA5_ENVELOPE = "jpn_kaku5_190x240mm";

        /// <summary>
        /// 142x205 mm
        /// </summary>
        public const string JIS_KAKUGATA7_ENVELOPE = "jpn_kaku7_142x205mm";

        /// <summary>
        /// 119x197 mm
        /// </summary>
        public const string JIS_KAKUGATA8_ENVELOPE = "jpn_kaku8_119x197mm";

        /// <summary>
        /// 90x205 mm
        /// </summary>
        public const string JIS_CHOU4_ENVELOPE = "jpn_chou4_90x205mm";

        /// <summary>
        /// 90x225 mm
        /// </summary>
        public const string JIS_CHOU40_ENVELOPE = "jpn_chou40_90x225mm";

        /// <summary>
        /// 120x235 mm
        /// </summary>
        public const string JIS_CHOU3_ENVELOPE = "jpn_chou3_120x235mm";

        /// <summary>
        /// 111.1x146 mm
        /// </summary>
        public const string JIS_CHOU2_ENVELOPE = "jpn_chou2_111.1x146mm";

        /// <summary>
        /// 100x148 mm
        /// </summary>
        public const string JIS_HAGAKI = "jpn_hagaki_100x148mm";

        /// <summary>
        /// 105x235 mm
        /// </summary>
        public const string JIS_YOU4_ENVELOPE = "jpn_you4_105x235mm";

        /// <summary>
        /// 98x190 mm
        /// </summary>
        public const string JIS_YOU6_ENVELOPE = "jpn_you6_98x190mm";

        /// <summary>
        /// 148x200 mm
        /// </summary>
        public const string JIS_OUFUKU = "jpn_oufuku_148x200mm";

        /// <summary>
        /// 240x322.1 mm
        /// </summary>
        public const string JIS_KAHU_ENVELOPE = "jpn_kahu_240x322.1mm";

        /// <summary>
        /// 97x151 mm
        /// </summary>
        public const string PRC_32K = "prc_32k_97x151mm";

        /// <summary>
        /// 146x215 mm
        /// </summary>
        public const string PRC_16K = "prc_16k_146x215mm";

        /// <summary>
        /// 267x389 mm
        /// </summary>
        public const string PRC_16K_LARGE = "om_pa-kai_267x389mm";

        /// <summary>
        /// 275x395 mm
        /// </summary>
        public const string PRC_8K_LARGE = "om_dai-pa-kai_275x395mm";

        /// <summary>
        /// 198x275 mm
        /// </summary>
        public const string PRC_4K_LARGE = "om_juuro-ku-kai_198x275mm";

        /// <summary>
        /// 102x165 mm
        /// </summary>
        public const string PRC_NUMBER1_ENVELOPE = "prc_1_102x165mm";

        /// <summary>
        /// 102x176 mm
        /// </summary>
        public const string PRC_NUMBER2_ENVELOPE = "prc_2_102x176mm";

        /// <summary>
        /// 125x176 mm
        /// </summary>
        public const string PRC_NUMBER3_ENVELOPE = "prc_3_125x176mm";

        /// <summary>
        /// 110x208 mm
        /// </summary>
        public const string PRC_NUMBER4_ENVELOPE = "prc_4_110x208mm";

        /// <summary>
        /// 120x320 mm
        /// </summary>
        public const string PRC_NUMBER6_ENVELOPE = "prc_6_120x320mm";

        /// <summary>
        /// 160x230 mm
        /// </summary>
        public const string PRC_NUMBER7_ENVELOPE = "prc_7_160x230mm";

        /// <summary>
        /// 120x309 mm
        /// </summary>
        public const string PRC_NUMBER8_ENVELOPE = "prc_8_120x309mm";

        /// <summary>
        /// 324x458 mm
        /// </summary>
        public const string PRC_NUMBER10_ENVELOPE = "prc_10_324x458mm";

        /// <summary>
        /// 7.75x10.75 in
        /// </summary>
        public const string PRC_ROC_16K = "roc_16k_7.75x10.75in";

        /// <summary>
        /// 10.75x15.5 in
        /// </summary>
        public const string PRC_ROC_8K = "roc_8k_10.75x15.5in";

        /// <summary>
        /// A collection of all standard names and their human-readable counterparts.
        /// </summary>
        public static readonly NameValueCollection Names = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase)
        {
            { NA_3X5, "3 x 5" },
            { NA_4X6, "4 x 6" },
            { NA_5X7, "5 x 7" },
            { NA_5X8, "5 x 8" },
            { NA_6X8, "6 x 8" },
            { NA_6X9, "6 x 9" },
            { NA_7X9, "7 x 9" },
            { NA_8X10, "8 x 10" },
            { NA_8X13, "8 x 13" },
            { NA_8_94X14, "8.94 x 14" },
            { NA_9X11, "9 x 11" },
            { NA_9X12, "9 x 12" },
            { NA_10X11, "10 x 11" },
            { NA_11X12, "11 x 12" },
            { NA_11X14, "11 x 14" },
            { NA_11X15, "11 x 15" },
            { NA_11X17, "11 x 17" },
            { NA_12X14, "12 x 14" },
            { NA_12X18, "12 x 18" },
            { NA_12X19, "12 x 19" },
            { NA_12X19_17, "12 x 19 1/6" },
            { NA_13X19, "13 x 19" },
            { NA_17X22, "17 x 22" },
            { NA_18X24, "18 x 24" },
            { NA_22X34, "22 x 34" },
            { NA_24X36, "24 x 36" },
            { NA_28X40, "28 x 40" },
            { NA_30X42, "30 x 42" },
            { NA_34X44, "34 x 44" },
            { NA_36X48, "36 x 48" },
            { NA_44X68, "44 x 68" },
            { NA_10X13_ENVELOPE, "10 x 13 Envelope" },
            { NA_10X14_ENVELOPE, "10 x 14 Envelope" },
            { NA_10X15_ENVELOPE, "10 x 15 Envelope" },
            { NA_PERSONAL_ENVELOPE, "Personal Envelope" },
            { NA_MONARCH_ENVELOPE, "Monarch Envelope" },
            { NA_NUMBER9_ENVELOPE, "#9 Envelope" },
            { NA_NUMBER10_ENVELOPE, "#10 Envelope" },
            { NA_NUMBER11_ENVELOPE, "#11 Envelope" },
            { NA_NUMBER12_ENVELOPE, "#12 Envelope" },
            { NA_NUMBER14_ENVELOPE, "#14 Envelope" },
            { NA_A2_ENVELOPE, "A2 Envelope" },
            { NA_C5_ENVELOPE, "C5 Envelope" },
            { NA_US_EXECUTIVE, "US Executive" },
            { NA_US_LETTER, "US Letter" },
            { NA_US_LETTER_PLUS, "US Letter (Plus)" },
            { NA_US_LETTER_EXTRA, "US Letter (Extra)" },
            { NA_US_LEGAL, "US Legal" },
            { NA_US_LEGAL_EXTRA, "US Legal (Extra)" },
            { NA_US_FANFOLD, "US Fanfold" },
            { NA_STATEMENT, "Statement" },
            { NA_QUARTO, "Quarto" },
            { NA_OFICIO, "Oficio" },
            { NA_FOOLSCAP, "Foolscap" },
            { NA_EUROPEAN_FANFOLD, "European Fanfold" },
            { ISO_A10, "A10" },
            { ISO_A9, "A9" },
            { ISO_A8, "A8" },
            { ISO_A7, "A7" },
            { ISO_A6, "A6" },
            { ISO_A5, "A5" },
            { ISO_A5_EXTRA, "A5 (Extra)" },
            { ISO_A4, "A4" },
            { ISO_A4_TAB, "A4 (Tab)" },
            { ISO_A4_EXTRA, "A4 (Extra)" },
            { ISO_A4X3, "A4x3" },
            { ISO_A4X4, "A4x4" },
            { ISO_A4X5, "A4x5" },
            { ISO_A4X6, "A4x6" },
            { ISO_A4X7, "A4x7" },
            { ISO_A4X8, "A4x8" },
            { ISO_A4X9, "A4x9" },
            { ISO_A3, "A3" },
            { ISO_A3_EXTRA, "A3 (Extra)" },
            { ISO_A3X3, "A3x3" },
            { ISO_A3X4, "A3x4" },
            { ISO_A3X5, "A3x5" },
            { ISO_A3X6, "A3x6" },
            { ISO_A3X7, "A3x7" },
            { ISO_A2, "A2" },
            { ISO_A2X3, "A2x3" },
            { ISO_A2X4, "A2x4" },
            { ISO_A2X5, "A2x5" },
            { ISO_A1, "A1" },
            { ISO_A1X3, "A1x3" },
            { ISO_A1X4, "A1x4" },
            { ISO_A0, "A0" },
            { ISO_A0X2, "A0x2" },
            { ISO_A0X3, "A0x3" },
            { ISO_B10, "B10" },
            { ISO_B9, "B9" },
            { ISO_B8, "B8" },
            { ISO_B7, "B7" },
            { ISO_B6_ENVELOPE, "B6 Envelope" },
            { ISO_B6C4_ENVELOPE, "B6/C4 Envelope" },
            { ISO_B5_ENVELOPE, "B5 Envelope" },
            { ISO_B5_EXTRA, "B5 (Extra)" },
            { ISO_B4_ENVELOPE, "B4 Envelope" },
            { ISO_B3, "B3" },
            { ISO_B2, "B2" },
            { ISO_B1, "B1" },
            { ISO_B0, "B0" },
            { ISO_C10_ENVELOPE, "C10 Envelope" },
            { ISO_C9_ENVELOPE, "C9 Envelope" },
            { ISO_C8_ENVELOPE, "C8 Envelope" },
            { ISO_C7_ENVELOPE, "C7 Envelope" },
            { ISO_C7C6_ENVELOPE, "C7/C6 Envelope" },
            { ISO_C6_ENVELOPE, "C6 Envelope" },
            { ISO_C6C5_ENVELOPE, "C6/C5 Envelope" },
            { ISO_C5_ENVELOPE, "C5 Envelope" },
            { ISO_C4_ENVELOPE, "C4 Envelope" },
            { ISO_C3_ENVELOPE, "C3 Envelope" },
            { ISO_C2_ENVELOPE, "C2 Envelope" },
            { ISO_C1_ENVELOPE, "C1 Envelope" },
            { ISO_C0_ENVELOPE, "C0 Envelope" },
            { ISO_DL_ENVELOPE, "DL Envelope" },
            { ISO_RA4, "RA4" },
            { ISO_SRA4, "SRA4" },
            { ISO_RA3, "RA3" },
            { ISO_SRA3, "SRA3" },
            { ISO_RA2, "RA2" },
            { ISO_SRA2, "SRA2" },
            { ISO_RA1, "RA1" },
            { ISO_SRA1, "SRA1" },
            { ISO_RA0, "RA0" },
            { ISO_SRA0, "SRA0" },
            { OM_100X150, "100 x 150mm" },
            { OM_100X200, "100 x 200mm" },
            { OM_130X180, "130 x 180mm" },
            { OM_200X300, "200 x 300mm" },
            { OM_ITALIAN_ENVELOPE, "Italian Envelope" },
            { OM_POSTFIX_ENVELOPE, "Postfix Envelope" },
            { OM_FOLIO, "Folio" },
            { OM_FOLIO_SPECIAL, "Folio (Special)" },
            { OM_INVITATION_ENVELOPE, "Invitation Envelope" },
            { JIS_B10, "JIS B10" },
            { JIS_B9, "JIS B9" },
            { JIS_B8, "JIS B8" },
            { JIS_B7, "JIS B7" },
            { JIS_B6, "JIS B6" },
            { JIS_B5, "JIS B5" },
            { JIS_B4, "JIS B4" },
            { JIS_B3, "JIS B3" },
            { JIS_B2, "JIS B2" },
            { JIS_B1, "JIS B1" },
            { JIS_B0, "JIS B0" },
            { JIS_EXECUTIVE, "JIS Executive" },
            { JIS_KAKUGATA2_ENVELOPE, "Kakugata 2 Envelope" },
            { JIS_KAKUGATA3_ENVELOPE, "Kakugata 3 Envelope" },
            { JIS_KAKUGATA4_ENVELOPE, "Kakugata 4 Envelope" },
            { JIS_KAKUGATA5_ENVELOPE, "Kakugata 5 Envelope" },
            { JIS_KAKUGATA7_ENVELOPE, "Kakugata 7 Envelope" },
            { JIS_KAKUGATA8_ENVELOPE, "Kakugata 8 Envelope" },
            { JIS_CHOU4_ENVELOPE, "Chou 4 Envelope" },
            { JIS_CHOU40_ENVELOPE, "Chou 40 Envelope" },
            { JIS_CHOU3_ENVELOPE, "Chou 3 Envelope" },
            { JIS_CHOU2_ENVELOPE, "Chou 2 Envelope" },
            { JIS_HAGAKI, "Hagaki" },
            { JIS_YOU4_ENVELOPE, "You 4 Envelope" },
            { JIS_YOU6_ENVELOPE, "You 6 Envelope" },
            { JIS_OUFUKU, "Oufuku Reply Postcard" },
            { JIS_KAHU_ENVELOPE, "Kahu Envelope" },
            { PRC_32K, "Chinese 32k" },
            { PRC_16K, "Chinese 16k" },
            { PRC_16K_LARGE, "Chinese 16k (Large)" },
            { PRC_8K_LARGE, "Chinese 8k (Large)" },
            { PRC_4K_LARGE, "Chinese 4k (Large)" },
            { PRC_NUMBER1_ENVELOPE, "Chinese #1 Envelope" },
            { PRC_NUMBER2_ENVELOPE, "Chinese #2 Envelope" },
            { PRC_NUMBER3_ENVELOPE, "Chinese #3 Envelope" },
            { PRC_NUMBER4_ENVELOPE, "Chinese #4 Envelope" },
            { PRC_NUMBER6_ENVELOPE, "Chinese #6 Envelope" },
            { PRC_NUMBER7_ENVELOPE, "Chinese #7 Envelope" },
            { PRC_NUMBER8_ENVELOPE, "Chinese #8 Envelope" },
            { PRC_NUMBER10_ENVELOPE, "Chinese #10 Envelope" },
            { PRC_ROC_16K, "ROC 16k" },
            { PRC_ROC_8K, "ROC 8k" }
        };

        /// <summary>
        /// Lists all the standard North American paper sizes.
        /// </summary>
        public static readonly string[] NorthAmerica = new string[]
        {
            NA_3X5,
            NA_4X6,
            NA_5X7,
            NA_5X8,
            NA_6X8,
            NA_6X9,
            NA_7X9,
            NA_8X10,
            NA_8X13,
            NA_8_94X14,
            NA_9X11,
            NA_9X12,
            NA_10X11,
            NA_11X12,
            NA_11X14,
            NA_11X15,
            NA_11X17,
            NA_12X14,
            NA_12X18,
            NA_12X19,
            NA_12X19_17,
            NA_13X19,
            NA_17X22,
            NA_18X24,
            NA_22X34,
            NA_24X36,
            NA_28X40,
            NA_30X42,
            NA_34X44,
            NA_36X48,
            NA_44X68,
            NA_10X13_ENVELOPE,
            NA_10X14_ENVELOPE,
            NA_10X15_ENVELOPE,
            NA_PERSONAL_ENVELOPE,
            NA_MONARCH_ENVELOPE,
            NA_NUMBER9_ENVELOPE,
            NA_NUMBER10_ENVELOPE,
            NA_NUMBER11_ENVELOPE,
            NA_NUMBER12_ENVELOPE,
            NA_NUMBER14_ENVELOPE,
            NA_A2_ENVELOPE,
            NA_C5_ENVELOPE,
            NA_US_EXECUTIVE,
            NA_US_LETTER,
            NA_US_LETTER_PLUS,
            NA_US_LETTER_EXTRA,
            NA_US_LEGAL,
            NA_US_LEGAL_EXTRA,
            NA_US_FANFOLD,
            NA_STATEMENT,
            NA_QUARTO,
            NA_OFICIO,
            NA_FOOLSCAP,
            NA_EUROPEAN_FANFOLD
        };

        /// <summary>
        /// Lists all the standard ISO paper sizes.
        /// </summary>
        public static readonly string[] ISO = new string[]
        {
            ISO_A10,
            ISO_A9,
            ISO_A8,
            ISO_A7,
            ISO_A6,
            ISO_A5,
            ISO_A5_EXTRA,
            ISO_A4,
            ISO_A4_TAB,
            ISO_A4_EXTRA,
            ISO_A4X3,
            ISO_A4X4,
            ISO_A4X5,
            ISO_A4X6,
            ISO_A4X7,
            ISO_A4X8,
            ISO_A4X9,
            ISO_A3,
            ISO_A3_EXTRA,
            ISO_A3X3,
            ISO_A3X4,
            ISO_A3X5,
            ISO_A3X6,
            ISO_A3X7,
            ISO_A2,
            ISO_A2X3,
            ISO_A2X4,
            ISO_A2X5,
            ISO_A1,
            ISO_A1X3,
            ISO_A1X4,
            ISO_A0,
            ISO_A0X2,
            ISO_A0X3,
            ISO_B10,
            ISO_B9,
            ISO_B8,
            ISO_B7,
            ISO_B6_ENVELOPE,
            ISO_B6C4_ENVELOPE,
            ISO_B5_ENVELOPE,
            ISO_B5_EXTRA,
            ISO_B4_ENVELOPE,
            ISO_B3,
            ISO_B2,
            ISO_B1,
            ISO_B0,
            ISO_C10_ENVELOPE,
            ISO_C9_ENVELOPE,
            ISO_C8_ENVELOPE,
            ISO_C7_ENVELOPE,
            ISO_C7C6_ENVELOPE,
            ISO_C6_ENVELOPE,
            ISO_C6C5_ENVELOPE,
            ISO_C5_ENVELOPE,
            ISO_C4_ENVELOPE,
            ISO_C3_ENVELOPE,
            ISO_C2_ENVELOPE,
            ISO_C1_ENVELOPE,
            ISO_C0_ENVELOPE,
            ISO_DL_ENVELOPE,
            ISO_RA4,
            ISO_SRA4,
            ISO_RA3,
            ISO_SRA3,
            ISO_RA2,
            ISO_SRA2,
            ISO_RA1,
            ISO_SRA1,
            ISO_RA0,
            ISO_SRA0
        };

        /// <summary>
        /// Lists all the other standard paper sizes.
        /// </summary>
        public static readonly string[] Other = new string[]
        {
            OM_100X150,
            OM_100X200,
            OM_130X180,
            OM_200X300,
            OM_ITALIAN_ENVELOPE,
            OM_POSTFIX_ENVELOPE,
            OM_FOLIO,
            OM_FOLIO_SPECIAL,
            OM_INVITATION_ENVELOPE
        };

        /// <summary>
        /// Lists all the JIS paper sizes.
        /// </summary>
        public static readonly string[] Japan = new string[]
        {
            JIS_B10,
            JIS_B9,
            JIS_B8,
            JIS_B7,
            JIS_B6,
            JIS_B5,
            JIS_B4,
            JIS_B3,
            JIS_B2,
            JIS_B1,
            JIS_B0,
            JIS_EXECUTIVE,
            JIS_KAKUGATA2_ENVELOPE,
            JIS_KAKUGATA3_ENVELOPE,
            JIS_KAKUGATA4_ENVELOPE,
            JIS_KAKUGATA5_ENVELOPE,
            JIS_KAKUGATA7_ENVELOPE,
            JIS_KAKUGATA8_ENVELOPE,
            JIS_CHOU4_ENVELOPE,
            JIS_CHOU40_ENVELOPE,
            JIS_CHOU3_ENVELOPE,
            JIS_CHOU2_ENVELOPE,
            JIS_HAGAKI,
            JIS_YOU4_ENVELOPE,
            JIS_YOU6_ENVELOPE,
            JIS_OUFUKU,
            JIS_KAHU_ENVELOPE
        };

        /// <summary>
        /// Lists all the Chinese paper sizes.
        /// </summary>
        public static readonly string[] China = new string[]
        {
            PRC_32K,
            PRC_16K,
            PRC_16K_LARGE,
            PRC_8K_LARGE,
            PRC_4K_LARGE,
            PRC_NUMBER1_ENVELOPE,
            PRC_NUMBER2_ENVELOPE,
            PRC_NUMBER3_ENVELOPE,
            PRC_NUMBER4_ENVELOPE,
            PRC_NUMBER6_ENVELOPE,
            PRC_NUMBER7_ENVELOPE,
            PRC_NUMBER8_ENVELOPE,
            PRC_NUMBER10_ENVELOPE,
            PRC_ROC_16K,
            PRC_ROC_8K
        };

        /// <summary>
        /// Lists all the standard paper sizes in a single collection.
        /// </summary>
        public static string[] All = new[] { NorthAmerica, ISO, Other, Japan, China }.SelectMany(x => x).ToArray();
    }
}
