/*
 * Converts flat JSON translation files (string-to-string maps) in the streaming-assets Languages
 * folder into two-column key,value CSV files, and parses such CSV text back into a dictionary. On
 * export, quotes in values are doubled, fields holding a comma are wrapped in quotes, and line
 * breaks become literal \n and \r sequences. CsvToDictionary undoes those steps through
 * RevertTranslation. Besides the constant quote strings, the methods share no state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

public static class TranslationCSVExporter
{
    private static readonly string DoubleQuote = "\"\"";
    private static readonly string TripleQuote = "\"\"\"";
    /// <summary>
    /// Quote is a const, so it can be used here before its declaration.
    /// </summary>
    private static readonly string[] Separators = new string[] {Quote};
    private const string Quote = "\"";
    public static readonly string LOC_PATH = Application.streamingAssetsPath + "/Languages";

    /// <summary>
    /// Being async void, callers cannot await this or catch its exceptions. Each file's conversion
    /// is awaited before the next one starts.
    /// </summary>
    public static async void ExportCsv()
    {
        Debug.Log("Exporting...");
        
        var files = Directory.GetFiles(LOC_PATH, "*.json");
        
        foreach (var filePath in files)
        {
            await LoadJsonAndConvertToCsv(filePath);
        }
        
        Debug.Log("Exporting finished");
    }

    private static async Task LoadJsonAndConvertToCsv(string translationPath)
    {
        using (var reader = File.OpenText(translationPath))
        {
            var jsonText = await reader.ReadToEndAsync();
            
            // Only a JSON object whose values are all strings fits this type. A null result, such
            // as for the text "null", logs an error and skips the file.
            var deserialized = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonText);
            if (deserialized == null)
            {
                Debug.LogError($"Can not load translation file: {translationPath}");
                return;
            }

            // For example, Languages/en.json is written to Languages/en.csv, and File.CreateText
            // replaces any existing file.
            var path = Path.Combine(Path.GetDirectoryName(translationPath), Path.GetFileNameWithoutExtension(translationPath) + ".csv");
            await SerializeDictionaryToCsv(deserialized, path);
        }
    }

    public static async Task SerializeDictionaryToCsv(Dictionary<string, string> dictionary, string pathToSave)
    {
        using (var writer = File.CreateText(pathToSave))
        {
            foreach (var pair in dictionary)
            {
                var key = pair.Key;
                var value = pair.Value;

                // Keys are only wrapped in quotes when they contain a comma; quotes inside them
                // are left as they are.
                key = HandleWithComma(key);
                // Quote doubling has to run before comma wrapping, or the wrapping quotes would be
                // doubled too.
                value = HandleWithQuote(value);
                value = HandleWithComma(value);
                // Escaping line breaks keeps each pair on one physical line, which CsvToDictionary
                // relies on when it splits the text on "\n".
                if (value.Contains("\n"))
                {
                    value = value.Replace("\n", "\\n");
                }
                if (value.Contains("\r"))
                {
                    value = value.Replace("\r", "\\r");
                }

                await writer.WriteLineAsync(key + "," + value);
            }
        }
    }

    private static string HandleWithQuote(string value)
    {
        if (value.Contains(Quote))
        {
            var splitted = value.Split(Separators, StringSplitOptions.None);
            var result = string.Empty;
            // The value both starts and ends with a quote, so the outer quotes become triple
            // quotes and the inner ones double quotes: "hi" splits into ["", "hi", ""] and becomes
            // """hi""".
            if (string.IsNullOrEmpty(splitted[0]) && string.IsNullOrEmpty(splitted[splitted.Length - 1]))
            {
                for (int index = 0; index < splitted.Length; index++)
                {
                    var part = splitted[index];
                    if (index == 0 || index == splitted.Length - 1)
                    {
                        result += TripleQuote;
                    }
                    else if (index != 1)
                    {
                        result += DoubleQuote;
                    }
                    result += part;
                }
            }
            else
            {
                // Otherwise every quote is doubled, so say "hi" now becomes say ""hi"" now.
                for (int index = 0; index < splitted.Length; index++)
                {
                    var part = splitted[index];
                    if (index != 0)
                    {
                        result = result + DoubleQuote + part;                            
                    }
                    else
                    {
                        result += part;
                    }
                }
            }
            return result;
        }
        return value;
    }

    private static string HandleWithComma(string value)
    {
        if (value.Contains(","))
        {
            value = Quote + value + Quote;
        }
        return value;
    }

    public static async Task<Dictionary<string, string>> CsvToDictionary(string mergeLocFilePath)
    {
        var result = new Dictionary<string, string>();
        using (var reader = File.OpenText(mergeLocFilePath))
        {
            var csvText = await reader.ReadToEndAsync();
            // Carriage returns are stripped from each row afterwards, so files with CRLF line
            // endings parse the same way.
            var lines = csvText.Split(new[] {"\n"}, StringSplitOptions.None);
            foreach (var row in lines)
            {
                var rowText = row;
                if (rowText.Contains("\r"))
                {
                    rowText = rowText.Replace("\r", string.Empty);
                }

                if (string.IsNullOrEmpty(rowText))
                {
                    continue;
                }

                string key;
                string translation;
                // A leading quote means the key contained a comma and was wrapped, so the first
                // occurrence of "," closes the key.
                if (rowText[0] == '\"')
                {
                    var brokenInTwo = rowText.Split(new[] { "\"," }, 2, StringSplitOptions.None);

                    key = brokenInTwo[0].Remove(0, 1);
                    translation = brokenInTwo[1];
                    if (translation.Length > 0 && translation[0] == '\"' && translation[translation.Length - 1] == '\"' && translation[1] != '\"')
                    {
                        // usually a translation inside quote ("something") is moved to be within two quotes ("""something""")
                        translation = RevertTranslation(translation.Remove(translation.Length-1).Remove(0,1));
                        if (translation.Contains("\\n"))
                        {
                            translation = translation.Replace("\\n", "\n");
                        }
                    }
                    else
                    {
                        translation = RevertTranslation(translation);
                    }
                }
                else if (rowText.Contains(",\"") || rowText.Contains(", \""))
                {
                    // The value was wrapped in quotes. The separator consumes the opening quote
                    // and RevertTranslation drops the closing one, so id,"a, b" yields key id and
                    // translation a, b.
                    var brokenInTwo = rowText.Split(new[] { ",\"", ", \"" }, 2, StringSplitOptions.None);

                    key = brokenInTwo[0];
                    translation = RevertTranslation(brokenInTwo[1]);
                }
                else
                {
                    // In an unquoted row, the key is the text before the first comma and the
                    // translation is only the text between the first and second comma.
                    var brokenInTwo = rowText.Split(new[] { "," }, StringSplitOptions.None);

                    key = brokenInTwo[0];
                    translation = RevertTranslation(brokenInTwo[1]);
                }

                // When a key repeats, the first occurrence is kept and later ones are only logged.
                if (!result.ContainsKey(key))
                {
                    result.Add(key, translation);
                }
                else
                {
                    Debug.LogError("Key with ID " + key + " already exists!");
                }
            }                
        }
        return result;
    }

    private static string RevertTranslation(string translation)
    {
        if (string.IsNullOrEmpty(translation))
        {
            return translation;
        }
        
        if (translation.Contains("\\n"))
        {
            translation = translation.Replace("\\n", "\n");
        }
        if (translation.Contains("\\r"))
        {
            translation = translation.Replace("\\r", "\r");
        }
        // A single trailing quote is the closing quote of a wrapped field, while a trailing "" is
        // an escaped quote and is kept.
        if (translation[translation.Length - 1] == '"' && !translation.EndsWith(DoubleQuote))
        {
            translation = translation.Remove(translation.Length - 1);
        }
        // This undoes the triple quotes that HandleWithQuote puts around a fully quoted value:
        // ""hi""" becomes ""hi"", and the next step turns that into "hi".
        if (translation.Contains(TripleQuote))
        {
            translation = translation.Replace(TripleQuote, DoubleQuote);                
        }
        if (translation.Contains(DoubleQuote))
        {
            translation = translation.Replace(DoubleQuote, Quote);
            // A second pass collapses what the first one leaves behind, for example """" becomes
            // "" and then ".
            if (translation.Contains(DoubleQuote))
            {
                translation = translation.Replace(DoubleQuote, Quote);
            }
        }

        return translation;
    }
}
