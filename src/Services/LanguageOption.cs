namespace SyroNex.Services;

/// <summary>
/// Being a record, two options with equal Code and Name compare equal.
/// </summary>
public record LanguageOption(string Code, string Name);
