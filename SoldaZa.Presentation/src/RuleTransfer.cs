using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation;

/// <summary>
/// What <see cref="RuleTransfer.FromJson"/> made of the text it was given.
/// </summary>
/// <remarks>
/// Why more than "parsed or not": <c>Invalid</c> and <c>TooMany</c> both
/// decline and keep the rules on hand, but they must read differently. A cap is
/// by design and unparsable text is a broken paste; telling them apart is what
/// lets a message say the right thing.
/// </remarks>
public enum RuleTransferStatus
{
    /// <summary>The text was not recognizable as a rule set.</summary>
    Invalid,
    /// <summary>The text held no rules, e.g. an empty <c>rules</c> field.</summary>
    Empty,
    /// <summary>More than <see cref="RuleTransfer.MaxRules"/> were presented.</summary>
    TooMany,
    /// <summary><see cref="RuleTransferPayload.Rules"/> holds the parsed rules.</summary>
    Ok,
}

/// <summary>The outcome of parsing a presented rule set.</summary>
/// <param name="Status">What happened.</param>
/// <param name="Rules">
/// The rules in the order they were presented (empty unless
/// <paramref name="Status"/> is <see cref="RuleTransferStatus.Ok"/>).
/// </param>
public sealed record RuleTransferPayload(
    RuleTransferStatus Status,
    IReadOnlyList<Rule> Rules)
{
    /// <summary>A payload that failed or declined, with no rules.</summary>
    public static RuleTransferPayload Of(RuleTransferStatus status) =>
        new(status, System.Array.Empty<Rule>());
}

/// <summary>
/// Text import and export of rules, and retargeting a rule to a process name.
/// </summary>
public static class RuleTransfer
{
    // The bulk cap; the text path declines past it.
    public const int MaxRules = 64;

    /// <summary>
    /// One shared formatter with two-space indentation, so exported text is stable and readable
    /// when pasted.
    /// </summary>
    private static readonly JsonFormatter Formatter =
        new(JsonFormatter.Settings.Default.WithIndentation("  "));

    /// <summary>
    /// Serializes rules as the editor's text form, in protobuf JSON.
    /// </summary>
    /// <remarks>
    /// Why one shape both ways: what is imported must be re-exportable by copy,
    /// so the round trip cannot be a second, hand-written format.
    /// </remarks>
    public static string ToJson(IEnumerable<Rule> rules)
    {
        // The rules go in as given, in order, and the wrapper message is the same type FromJson
        // parses, so output can be re-imported.
        var body = new RuleListResult();
        body.Rules.AddRange(rules);

        return Formatter.Format(body);
    }

    /// <summary>
    /// Parses presented text into rules, or says why it could not.
    /// </summary>
    /// <remarks>
    /// Why the status is reported rather than thrown: a malformed paste is a
    /// mistake to decline, not a fault - the caller keeps its rules.
    /// </remarks>
    public static RuleTransferPayload FromJson(string json)
    {
        // Null, empty and whitespace-only text count as Empty rather than Invalid, since nothing
        // was pasted.
        if (string.IsNullOrWhiteSpace(json))
        {
            return RuleTransferPayload.Of(RuleTransferStatus.Empty);
        }

        RuleListResult body;

        try
        {
            // Both parser exception types mean the text is not a rule set, so both map to Invalid;
            // any other exception propagates.
            body = JsonParser.Default.Parse<RuleListResult>(json);
        }
        catch (InvalidJsonException)
        {
            return RuleTransferPayload.Of(RuleTransferStatus.Invalid);
        }
        catch (InvalidProtocolBufferException)
        {
            return RuleTransferPayload.Of(RuleTransferStatus.Invalid);
        }

        // Empty is checked before the cap, so a document with a rules field of zero entries never
        // reads as TooMany.
        if (body.Rules.Count == 0)
        {
            return RuleTransferPayload.Of(RuleTransferStatus.Empty);
        }

        // The cap is inclusive: exactly 64 rules pass, 65 return TooMany with no rules, rather
        // than a truncated list.
        if (body.Rules.Count > MaxRules)
        {
            return RuleTransferPayload.Of(RuleTransferStatus.TooMany);
        }

        // The rules are copied into a list in presented order, so the payload does not share the
        // parsed message's repeated field.
        return new RuleTransferPayload(
            RuleTransferStatus.Ok, body.Rules.ToList());
    }

    /// <summary>
    /// A rule that applies to a process by name.
    /// </summary>
    /// <remarks>
    /// Why the id and path are cleared: the copy is a new rule, and one created
    /// for this process names the binary rather than wherever the source was
    /// attached.
    /// </remarks>
    public static Rule Retarget(Rule source, string matchName)
    {
        // Copy, then retarget: every other field of the source is kept - the
        // priority, and the CPU sets whether or not the management flag is on -
        // so adding from a view is one gesture, not a second settings pass.
        return new Rule(source)
        {
            RuleId = string.Empty,
            MatchName = matchName,
            MatchPath = string.Empty,
        };
    }
}
