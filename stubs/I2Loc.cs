// Stand-in for I2 Localization: the language sources that the game fills, with their languages and terms.
using System.Collections.Generic;
using System.Linq;

namespace I2.Loc;

public static class LocalizationManager
{
    public static List<LanguageSourceData> Sources { get; } = new();
}

public record LanguageData(string Name);

/// <summary>A term and its text in each language of the source, one slot per language.</summary>
public record TermData(string Term, string[] Languages);

public class LanguageSourceData
{
    public List<LanguageData> mLanguages = new();
    public List<TermData> mTerms = new();

    public TermData? GetTermData(string term, bool allowCategoryMistmatch = false) => mTerms.Find(t => t.Term == term);

    public TermData AddTerm(string term)
    {
        var termData = new TermData(term, Enumerable.Repeat("", mLanguages.Count).ToArray());
        mTerms.Add(termData);
        return termData;
    }
}
