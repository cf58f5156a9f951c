using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

#nullable disable
namespace LANVELIO.AI.PrimeTranslate.Services.Export
{
  /// <summary>
  /// Per-file job details. Public properties are written by Newtonsoft.Json; members marked
  /// JsonIgnore are left out.
  /// </summary>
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
    /// JsonIgnore keeps transfer progress out of the saved details. A deserialized instance comes
    /// back with this list null, because the parameterless constructor sets nothing.
    /// </summary>
    [JsonIgnore]
    public List<byte[]> DownloadedPartsStat { get; private set; }

    /// <summary>
    /// Also left out of JSON, so a deserialized instance has this array null.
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
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GPTFileDetailsClient(string srcpath)
    {
    }

    public GPTFileDetailsClient()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitNecessaryData(bool srcfilesession)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitData4UploadingIntermediateFile()
    {
    }

    /// <summary>
    /// Produces 32 uppercase hex characters with the dashes removed, e.g.
    /// "9E107D9D372BB6826BD81D3542A419D6". Throws if SourceFilePath is missing or unreadable.
    /// </summary>
    private void GetFileHashcode()
    {
      using (FileStream fileStream = new FileStream(this.SourceFilePath, FileMode.Open, FileAccess.Read))
      {
        MD5 md5 = MD5.Create();
        byte[] hash = md5.ComputeHash((Stream) fileStream);
        this.FileHashcode = BitConverter.ToString(hash).Replace("-", "");
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetFinalGPTInstructions2Send() => (string) null;

    /// <summary>
    /// Shows the file name only, without its folder, or "NONE" when no source path is set.
    /// </summary>
    public override string ToString()
    {
      return !string.IsNullOrEmpty(this.SourceFilePath) ? Path.GetFileName(this.SourceFilePath) : "NONE";
    }

    public void RefreshProcessedFilePath()
    {
      this.ProcessedFilePath = this.GetProcessedFilePath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetProcessedFilePath() => (string) null;

    /// <summary>
    /// Same folder, with the extension swapped for ".int.txt": C:\jobs\report.docx gives
    /// C:\jobs\report.int.txt. A bare file name has an empty directory, so the result is relative.
    /// A blank source path yields an empty string.
    /// </summary>
    private string GetIntermediateFilePath()
    {
      if (string.IsNullOrWhiteSpace(this.SourceFilePath))
        return string.Empty;
      string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.SourceFilePath);
      return Path.Combine(Path.GetDirectoryName(this.SourceFilePath), fileNameWithoutExtension + ".int.txt");
    }
  }
}
