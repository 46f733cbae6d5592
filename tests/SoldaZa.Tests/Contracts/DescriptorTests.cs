/*
 * Checks the generated protobuf contracts: every concrete message type's static Descriptor points
 * back to that same type, and a rule list survives a round trip through protobuf JSON.
 */
using Google.Protobuf;
using Google.Protobuf.Reflection;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Tests.Contracts;

public class DescriptorTests
{
    [Fact]
    public void Every_message_finds_its_own_descriptor()
    {
        var messages = typeof(RequestEnvelope).Assembly.GetTypes()
            .Where(t => typeof(IMessage).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        // Ensures the reflection scan really found the contract messages, so the loop below is not
        // vacuously true.
        Assert.True(messages.Count > 150);
        foreach (var type in messages)
        {
            var descriptor = (MessageDescriptor)type.GetProperty("Descriptor")!.GetValue(null)!;
            Assert.Equal(type, descriptor.ClrType);
        }
    }

    [Fact]
    public void A_rule_list_survives_json()
    {
        var list = new RuleListResult();
        list.Rules.Add(new Rule { RuleId = "r1", MatchName = "game.exe", Priority = PriorityClass.High, Enabled = true });
        list.Rules[0].CpuSetIds.Add([4, 5]);

        var json = JsonFormatter.Default.Format(list);
        var read = JsonParser.Default.Parse<RuleListResult>(json);

        // Enums are written under their proto value names in JSON.
        Assert.Contains("PRIORITY_CLASS_HIGH", json);
        // The comparison is protobuf value equality, so the repeated CPU set ids must survive the
        // round trip too.
        Assert.Equal(list, read);
    }
}
