/*
 * Describes one file job for the translation service, serialized as JSON except for members marked
 * JsonIgnore: languages, prompts, model and key settings, paths, hash and part counts. The
 * constructors that take a path set the source path and the stage Waiting4Uploading.
 * InitNecessaryData must then derive the intermediate and processed paths and the download list,
 * and, for a source-file session, the hash, part count and upload flags.
 * InitData4UploadingIntermediateFile relies on the intermediate path set there.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

#nullable disable
namespace LANVELIO.AI.PrimeTranslate.Services.Export
{
  internal class GPTFileDetailsClient
  {
    [JsonIgnore]
    private const string gCopilotInstructionIndicator = "~~LANVELIO~~COPINSTRUCTIONS~~";
    [JsonIgnore]
    private const string gseparator = "^";
    [JsonIgnore]
    private int _totalparts2download;
    public string FileIdOnServer { get; set; }
    public string FromLangName { get; set; }
    public string ToLangName { get; set; }
    public string SourceFilePath { get; set; }
    public string CounterpartFilePath { get; set; }
    public string ProcessedFilePath { get; set; }
    public string IntermediateFilePath { get; set; }
    /// <summary>
    /// The full constructor defaults the optional text fields to NONE. The final instructions leave
    /// out values that are NONE or blank.
    /// </summary>
    public string FewshotExamples { get; set; }
    public string GPTInstructions { get; set; }
    public string GPTSystemPrompt { get; set; }
    public string Temperature { get; set; }
    public string GPTAPIKEY { get; set; }
    public string GPTORGID { get; set; }
    public string GPTMODELNAME { get; set; }
    public GPTTaskTypeEnum GPTTaskType { get; set; }
    public GPTMTEnginesEnum MTEngineToUse { get; set; }
    public GPTTargetFileTypeEnum TargetFileType { get; set; }
    public string StyleNameToExclude { get; set; }
    public bool SourceFileAsTemplateOnly { get; set; }
    public string UserGlossary { get; set; }
    public string UserTemplateFile { get; set; }
    public string FileHashcode { get; set; }
    public GPTFileProcessingStage FileProcessStage { get; set; }
    public int TotalParts2Upload { get; set; }

    [JsonIgnore]
    public string FinalGPTInstructions2Send => this.GetFinalGPTInstructions2Send();

    public int TotalParts2Download
    {
      get => this._totalparts2download;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this._totalparts2download = value;
    }

    /// <summary>
    /// Not serialized, so it is null on a deserialized or default-constructed instance until
    /// InitNecessaryData assigns a new list.
    /// </summary>
    [JsonIgnore]
    public List<byte[]> DownloadedPartsStat { get; private set; }

    /// <summary>
    /// Holds one flag per upload part and stays null until an init method sizes it to
    /// TotalParts2Upload.
    /// </summary>
    [JsonIgnore]
    public bool[] UploadedPartsStat { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GPTFileDetailsClient(
      string srcpath,
      string fromlang,
      string tolang,
      string gptprompt,
      GPTTaskTypeEnum tasktype,
      GPTMTEnginesEnum mtenginename,
      string temperature = "0.6",
      string gptapikey = "NONE",
      string gptorgid = "NONE",
      string gptmdlname = "NONE",
      string sysprompt = "NONE",
      string fewshot = "NONE",
      string userglossary = "NONE",
      string stylenametoexclude = "NONE")
      : this(srcpath)
    {
      // The chained constructor has already set the source path and the stage.
      this.FromLangName = fromlang;
      this.ToLangName = tolang;
      this.GPTInstructions = gptprompt;
      this.GPTTaskType = tasktype;
      this.MTEngineToUse = mtenginename;
      this.Temperature = temperature;
      this.GPTAPIKEY = gptapikey;
      this.GPTORGID = gptorgid;
      this.GPTMODELNAME = gptmdlname;
      this.GPTSystemPrompt = sysprompt;
      this.FewshotExamples = fewshot;
      this.UserGlossary = userglossary;
      this.StyleNameToExclude = stylenametoexclude;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GPTFileDetailsClient(string srcpath)
    {
      this.SourceFilePath = srcpath;
      this.FileProcessStage = GPTFileProcessingStage.Waiting4Uploading;
    }

    /// <summary>
    /// Sets nothing, so SourceFilePath, the stage and every other member keep their defaults.
    /// </summary>
    public GPTFileDetailsClient()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitNecessaryData(bool srcfilesession)
    {
      // A source-file session uploads the source itself; otherwise the intermediate file goes up
      // (InitData4UploadingIntermediateFile).
      this.IntermediateFilePath = this.GetIntermediateFilePath();
      // Both session kinds get these paths because they are set before the early return. The
      // download list is also reset on each call.
      this.RefreshProcessedFilePath();
      this.DownloadedPartsStat = new List<byte[]>();
      if (!srcfilesession)
        return;
      this.GetFileHashcode();
      // The part count follows CountFileParts, so a file that fills exactly N parts gets N+1, the
      // last one empty.
      this.TotalParts2Upload = FileChunks.FileChunker.CountFileParts(this.SourceFilePath, GptFileExport.GptFileExporter.PartSize);
      this.UploadedPartsStat = new bool[this.TotalParts2Upload];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitData4UploadingIntermediateFile()
    {
      // Throws when the intermediate file is missing or its path is empty. The resulting hash
      // replaces any source-file hash.
      using (FileStream fileStream = new FileStream(this.IntermediateFilePath, FileMode.Open, FileAccess.Read))
        this.FileHashcode = BitConverter.ToString(MD5.Create().ComputeHash(fileStream)).Replace("-", "");
      this.TotalParts2Upload = FileChunks.FileChunker.CountFileParts(this.IntermediateFilePath, GptFileExport.GptFileExporter.PartSize);
      this.UploadedPartsStat = new bool[this.TotalParts2Upload];
    }

    private void GetFileHashcode()
    {
      using (FileStream fileStream = new FileStream(this.SourceFilePath, FileMode.Open, FileAccess.Read))
      {
        MD5 md5 = MD5.Create();
        byte[] hash = md5.ComputeHash(fileStream);
        // BitConverter.ToString gives dash-separated uppercase hex pairs, and removing the dashes
        // leaves a 32-character string.
        this.FileHashcode = BitConverter.ToString(hash).Replace("-", "");
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetFinalGPTInstructions2Send()
    {
      // The instructions after the indicator: system prompt, instructions and few-shot examples
      // that are set, joined by the separator.
      string[] parts = new string[] { this.GPTSystemPrompt, this.GPTInstructions, this.FewshotExamples };
      // With the system prompt left at NONE, instructions A and few-shot examples B give the
      // indicator followed by A^B. When all three are unset, only the indicator remains.
      return gCopilotInstructionIndicator + string.Join(gseparator, Array.FindAll(parts, p => !string.IsNullOrWhiteSpace(p) && p != "NONE"));
    }

    public override string ToString()
    {
      return !string.IsNullOrEmpty(this.SourceFilePath) ? Path.GetFileName(this.SourceFilePath) : "NONE";
    }

    public void RefreshProcessedFilePath()
    {
      this.ProcessedFilePath = this.GetProcessedFilePath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetProcessedFilePath()
    {
      // Same folder, ".bil.txt" in place of the extension: C:\jobs\report.docx gives
      // C:\jobs\report.bil.txt.
      if (string.IsNullOrWhiteSpace(this.SourceFilePath))
        return string.Empty;
      return Path.Combine(Path.GetDirectoryName(this.SourceFilePath), Path.GetFileNameWithoutExtension(this.SourceFilePath) + ".bil.txt");
    }

    private string GetIntermediateFilePath()
    {
      // The file sits beside the source with .int.txt in place of the extension, so report.docx
      // gives report.int.txt.
      if (string.IsNullOrWhiteSpace(this.SourceFilePath))
        return string.Empty;
      string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.SourceFilePath);
      return Path.Combine(Path.GetDirectoryName(this.SourceFilePath), fileNameWithoutExtension + ".int.txt");
    }
  }
}
