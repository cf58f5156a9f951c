/*
 * Defines the shared enums and interop structs: bilingual layout and color choices, item status
 * and term origin, GPT file stages, engine and output-type choices, task-type bit flags, lock
 * selector bit flags, and fixed-layout machine-ID structs for native calls. Plain enums number
 * from 0 in declaration order, so their first member is also the default of any unset field. The
 * two [Flags] enums give explicit bit values so that members combine with bitwise OR.
 */
using System;
using System.Runtime.InteropServices;

namespace LANVELIO.AI.PrimeTranslate.Models
{
    /// <summary>
    /// In each of these four enums the first member is 0 and so the default: None, SideBySide,
    /// SourceBeforeTarget and PreferTm.
    /// </summary>
    public enum BilingualColorMode { None, HighlightSource, HighlightTarget }
    public enum BilingualLayoutMode { SideBySide, LineByLine, ParagraphByParagraph }
    public enum BilingualSourcePos { SourceBeforeTarget, TargetBeforeSource }
    public enum ExpertPriority { PreferTm, PreferTermbase, PreferExpertFiles }
}

namespace LANVELIO.AI.PrimeTranslate.Models
{
    public enum ItemStatus { UnTranslated, TranslatedUnreviewed, Reviewed }
    public enum TermOrigin { MultiTerm, UserFile, AIExtractor }
}

namespace LANVELIO.AI.PrimeTranslate.Services.Export
{
    /// <summary>
    /// Stages count from 0 to 10 in declaration order, with Waiting4Uploading at 0 and Completed at
    /// 10; inserting a member shifts every later value, which changes any stored or compared
    /// number.
    /// </summary>
    public enum GPTFileProcessingStage
    {
        Waiting4Uploading, 
        Uploading,
        SourceFileUploaded,
        Uploaded,
        Processing,
        Downloading,
        IntermediateDownloaded,
        PartiallyCompleted,
        IntermediateUploaded,
        IntermediateFinalDownloading,
        Completed,
    }

    public enum GPTMTEnginesEnum
    {
        None, 
        GoogleNMT,
        DeepLPRO,
        BaiduMT,
        YouDaoMT,
        BingMT,
        QQMT,
        SogouMT,
        RNMT,
        DVal1,
        DVal2,
        DVal3,
        DVal4,
        DVal5,
        DVal6,
        DVal7,
        DVal8,
        DVal9,
        DVal10,
        DVal11,
        DVal12,
        DVal13,
        DVal14,
        DVal15,
        DVal16,
        DVal17,
        DVal18,
        DVal19,
        DVal20,
    }

    /// <summary>
    /// SameAsSource is pinned to 0, so a zero-initialized field takes it; the rest count up, with
    /// Docx at 1 and TMX at 16.
    /// </summary>
    public enum GPTTargetFileTypeEnum
    {
        SameAsSource = 0,
        Docx,
        PPTX,
        XLSX,
        PDF,
        MindMap,
        Markdown,
        Visio,
        CAD,
        Publisher,
        LaText,
        Html,
        Xml,
        TXT,
        CSV,
        SDLXliff,
        TMX,
        DVal1,
        DVal2,
        DVal3,
        DVal4,
        DVal5,
        DVal6,
        DVal7,
        DVal8,
        DVal9,
        DVal10,
        DVal11,
        DVal12,
        DVal13,
        DVal14,
        DVal15,
        DVal16,
        DVal17,
        DVal18,
        DVal19,
        DVal20,
    }

    /// <summary>
    /// Each value is its own bit, so a task combines kinds with OR: TranslationOnlyTask |
    /// Paired_TwoColumns | BilingualTask = 2 + 32 + 16384 = 16418, and HasFlag tests each part; no
    /// member is 0, so a zero value matches no named flag.
    /// </summary>
    [FlagsAttribute]
    public enum GPTTaskTypeEnum
    {
        NormalGPTTask = 1,
        TranslationOnlyTask = 2,
        TranslationAndPolish = 4,
        SpellCheckOnly = 8,
        
        Paired_ParaByPara = 16,
        Paired_TwoColumns = 32,
        Paired_SeparatedByCharOnly = 64,
        Paired_SeparatedBySoftreturn = 128,
        Paired_ColoringSource = 256,
        Paired_ColoringTarget = 512,

        Paired_TargetPrecedingSource = 1024,
        
        ReplaceOrigWithRevisions = 2048,
        ProcessedTextOnly=4096,
        CreateNewFileOnSourceFile = 8192,
        BilingualTask = 16384,

        DVal1 = 32768,
        DVal2 = 65536,
        DVal3 = 131072,
        DVal4 = 262144,
        DVal5 = 524288,
        DVal6 = 1048576,
        DVal7 = 2097152,
        DVal8 = 4194304,
        DVal9 = 8388608,
        DVal10 = 16777216

    }
}
namespace LANVELIO.AI.PrimeTranslate.Utilities
{
    /// <summary>
    /// Underscores in the binary literals are digit separators only; members combine with OR, for
    /// example VLS_LOCK_IP_ADDR | VLS_LOCK_HOSTNAME = 0b0010 | 0b1000 = 10.
    /// </summary>
    [Flags]
    public enum LockSelectors
    {
        LockGroupA = 0b0001_0000_0000_0000,
        LockGroupB = 0b01_0000,
        LockGroupC = 0b0000_1000_0000_0000,
        LockGroupD = 0b0010_0000_0000,
        LockGroupE = 0b100,
        VLS_LOCK_ID_PROM = 0b0001,
        VLS_LOCK_IP_ADDR = 0b0010,
        VLS_LOCK_HOSTNAME = 0b0000_0000_0000_1000, /* 	host_name */
        VLS_LOCK_NW_SERIAL = 0b0100_0000, /* nw_serial */
        VLS_LOCK_CUSTOM = 0b0000_0001_0000_0000, /* custom */
        VLS_LOCK_CUSTOM_EX = 0b0000_0100_0000_0000, /* customEx(sysidcode) */
        /// <summary>
        /// Written in hex, 0x3000 sets two bits, so HasFlag(VLS_LOCK_UUID) is true only when both
        /// bits are present.
        /// </summary>
        VLS_LOCK_UUID = 0x0000_3000, /*uuid*/
        VLS_LOCK_PORTABLE_SERV = 0b1000_0000,
    };

    public enum GaldeNiaProductType
    {
        IxroVanPrimeTranslateSuite = 33,
    }
    public enum VLS_FILE_TYPE
    {
        VLS_LSERVRC = 0,
        LicenseServerRcConfig,
        VLS_ULSERVRC,
        VLS_GENERICCONF,
    }
}
namespace LANVELIO.AI.PrimeTranslate.Utilities
{
    public enum TagType
    {
        Text,
        OpenTag,
        CloseTag,
        SelfClosingTag,
    }
}
namespace LANVELIO.AI.PrimeTranslate.Utilities
{
    /// <summary>
    /// Pack = 1 lays the fields out in declaration order with no padding; the string marshals as an
    /// inline 64-character buffer that holds at most 63 characters plus the terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VLScustomEx
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string customEx;
        public int len;
    }

    /// <summary>
    /// Without a StructLayout attribute the struct still uses sequential layout but with default
    /// packing, so its padding may differ from VLScustomEx; field order and SizeConst values fix
    /// the native layout, and changing either shifts every later field.
    /// </summary>
    public struct VLSmachineID   /* machine id for lock */
    {
        public uint id_prom;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ip_addr;
        public uint disk_id;    /* not supported on some platforms */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string host_name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ethernet;
        public uint NetworkIpx;    /* NetWare */
        public uint nw_serial; /* NetWare */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string portserv_addr; /* client name used by PORTABLE_SERV */
        public uint custom;        /* ignore (for SENTINEL) */
        public uint reserved;      /* ignore (for future compatibility) */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 25)]
        public string cpu_id;
        /// <summary>
        /// Embedded by value, so its fixed buffer and int sit inline inside this struct.
        /// </summary>
        public VLScustomEx customEx;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string hard_disk_serial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
        public string cpu_info;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string Uuid;
        public uint unused2;
    }
}
namespace LANVELIO.AI.PrimeTranslate.Utilities
{
    internal enum RevisionTypeEnum
    {
        /// <summary>
        /// Text was deleted in this revision.
        /// </summary>
        Rev_Delete,
        /// <summary>
        /// Text was inserted in this revision.
        /// </summary>
        Rev_Insert,
        /// <summary>
        /// Follows Rev_Delete (0) and Rev_Insert (1), so it has the value 2.
        /// </summary>
        Unchanged
    }
}
