namespace DeliveryReport.Models;

public enum PaymentMethod
{
    Unknown,
    Cash,
    Card,
    Credit
}

// Normalizes raw POS payment-method labels: empty labels become "unknown", cash labels
// (with or without accents, Greek or English) collapse to one key, all others are title-cased.
public static class PaymentMethodNormalizer
{
    public const string Unknown = "Άγνωστο";
    public const string Cash = "Μετρητά";

    public static string Normalize(string? raw)
    {
        // Null, empty and whitespace-only labels all map to Unknown.
        string name = (raw ?? string.Empty).Trim();
        if (name.Length == 0) return Unknown;

        // Comparison ignores accents and case: "Μετρητά", "ΜΕΤΡΗΤΑ" and "Cash" all give the Cash
        // key.
        string key = RemoveDiacritics(name).ToLowerInvariant();
        if (key == "μετρητα" || key == "cash") return Cash;

        // Other labels keep their accents but get Greek title casing, so "ΚΑΡΤΑ" becomes "Καρτα"
        // (the stressed form survives only if the input had it).
        return ToTitleCase(name);
    }

    private static string ToTitleCase(string text)
    {
        System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo("el-GR");
        // Lower-cased first because ToTitleCase leaves all-caps words unchanged.
        return cultureInfo.TextInfo.ToTitleCase(text.ToLower(cultureInfo));
    }

    // Strips combining marks after NFD decomposition and recomposes the rest.
    private static string RemoveDiacritics(string text)
    {
        string normalizedString = text.Normalize(System.Text.NormalizationForm.FormD);
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        foreach (char c in normalizedString)
        {
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
            {
                stringBuilder.Append(c);
            }
        }
        return stringBuilder.ToString().Normalize(System.Text.NormalizationForm.FormC);
    }
}
