// Stand-in for the LANVELIO AI web service: the task that PrimeAITranslateClient.TranslateAsync sends
// (GptTaskExecution.ITranslationClient), for translation and for proofreading. The model is not
// rebuilt: each answer is computed from the request.
//
// POST {service url}gpttask        header X-Api-Key: <API key>   (missing or empty: 401, plain text)
// body: PrimeAITranslatorGPTTaskInfo as JSON, with its property names:
//   "GPTTaskType":          "Translation" or "Proofreading"
//   "Text2Process":         the units as a JSON array in a string, e.g. "[\"Click <tg1-2>Save</tg1-2>.\",\"Done\"]":
//                           the source texts to translate, or the current target texts to proofread
//   "UserTerms":            "source term => target term" lines (or a tab between)
//   "FewShotExamples":      "source => target" lines (translation)
//   "ModificationExamples": "before => after" lines (proofreading)
//   "ExpertKnowledgeData":  ExpertKnowledgeData as JSON ({"UserFiles":[{"Extension":".csv","TextData":"...",...}]});
//                           its .csv/.tsv/.txt files are glossaries, one pair a line, and so are the
//                           "source<TAB>target" lines of a bilingual .sdlxliff file
//   the other members (languages, model, temperature, prompt, ...) steer the model and are not read here.
// answer 200: PrimeAITranslateResponse as JSON:
//   {"TokenCount": words of the units sent and answered, "Translation": [one text per unit, in order],
//    "Glossary": ["source term => target term", ...: the user terms and glossary entries used]}
// Translation: in each unit the few-shot examples, user terms and glossary entries are put in place of
// their source text, the rest passes through. Proofreading: in each target the modification examples'
// "after" replaces their "before", and a user term or glossary entry left in the source language gets
// its target term. Tags and placeholders stay as they are (TermPairs). A body that is not this JSON,
// or an unknown GPTTaskType: 400, plain text.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace AiService
{
    internal static class GptTaskHandler
    {
        private static readonly string[] GlossaryExtensions = { ".csv", ".tsv", ".txt", ".sdlxliff" };

        public static GptTaskResult Process(GptTaskInfo task)
        {
            bool proofreading = string.Equals(task.GPTTaskType, "Proofreading", StringComparison.OrdinalIgnoreCase);
            if (!proofreading && !string.Equals(task.GPTTaskType, "Translation", StringComparison.OrdinalIgnoreCase))
                throw new ServiceException(400, "GPTTaskType must be \"Translation\" or \"Proofreading\", not \"" + task.GPTTaskType + "\".");
            List<string> units;
            try
            {
                units = JsonConvert.DeserializeObject<List<string>>(task.Text2Process ?? string.Empty);
            }
            catch (JsonException)
            {
                units = null;
            }
            if (units == null)
                throw new ServiceException(400, "Text2Process must hold the units as a JSON array of strings.");

            var pairs = new TermPairs();
            pairs.Add(proofreading ? task.ModificationExamples : task.FewShotExamples, false);
            pairs.Add(task.UserTerms, true);
            if (!string.IsNullOrWhiteSpace(task.ExpertKnowledgeData))
            {
                ExpertKnowledge knowledge = JsonConvert.DeserializeObject<ExpertKnowledge>(task.ExpertKnowledgeData);
                foreach (ExpertUserFile file in knowledge?.UserFiles ?? new List<ExpertUserFile>())
                {
                    string extension = "." + (file.Extension ?? string.Empty).TrimStart('.').ToLowerInvariant();
                    if (GlossaryExtensions.Contains(extension))
                        pairs.Add(file.TextData, true, extension == ".csv");
                }
            }

            var result = new GptTaskResult();
            foreach (string unit in units)
            {
                string answer = pairs.Apply(unit ?? string.Empty);
                result.Translation.Add(answer);
                result.TokenCount += TermPairs.CountWords(unit) + TermPairs.CountWords(answer);
            }
            result.Glossary = pairs.GlossaryUsed();
            return result;
        }
    }
}
