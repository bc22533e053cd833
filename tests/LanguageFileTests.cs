/*
 * Scans every .cs file under the nearest src folder above the test output for language keys, and
 * checks that each one is a key in src/Language/English.txt. Keys come from three forms: GetText
 * with a literal; GetText with className plus a literal, which gets the file's class name as a
 * prefix; and the string items of a literal list passed to SetLanguage(list, className), which get
 * the class name and a dot as a prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The shipped text file holds every key the code asks LanguageHelper for.
/// </summary>
public class LanguageFileTests
{
    [Fact]
    public void EveryKeyTheCodeAsksForIsInTheTextFile()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "src"))) root = root.Parent;
        string src = Path.Combine(root.FullName, "src");
        // A key is the text before the first '=', trimmed; comment lines starting with # are
        // skipped, and so are lines with no '=' or with '=' first.
        var keys = File.ReadAllLines(Path.Combine(src, "Language", "English.txt"))
            .Where(l => l.IndexOf('=') > 0 && !l.StartsWith("#"))
            .Select(l => l.Substring(0, l.IndexOf('=')).Trim()).ToHashSet();

        var asked = new List<string>();
        foreach (string file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
        {
            string code = File.ReadAllText(file);
            // Only the first class declared in a file gives the prefix; with no class the failed
            // match gives an empty prefix.
            string cls = Regex.Match(code, @"\bclass (\w+)").Groups[1].Value;
            asked.AddRange(Regex.Matches(code, @"GetText\(""([^""]+)""\)").Select(m => m.Groups[1].Value));
            asked.AddRange(Regex.Matches(code, @"GetText\(className \+ ""([^""]+)""\)").Select(m => cls + m.Groups[1].Value));
            // Lists passed to SetLanguage(list, className): the items of their literal lists.
            foreach (Match call in Regex.Matches(code, @"SetLanguage\((\w+), className\)"))
            {
                string items = Regex.Match(code, call.Groups[1].Value + @" = new List<string>\(\) \{([^}]*)\}").Groups[1].Value;
                asked.AddRange(Regex.Matches(items, @"""([^""]*)""").Select(m => cls + "." + m.Groups[1].Value));
            }
        }

        // This checks the scan itself: the key can only come from the SetLanguage pattern, so the
        // test cannot pass on an empty list of keys.
        Assert.Contains("TriggerSetting.Trigger at rising edge", asked);
        string[] missing = asked.Where(k => !keys.Contains(k)).Distinct().ToArray();
        Assert.True(missing.Length == 0, "Not in English.txt: " + string.Join(", ", missing));
    }
}
