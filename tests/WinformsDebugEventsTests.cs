/*
 * Checks the byte layout of serialized debug events: a length-prefixed type tag, then the fields.
 * The first serialization of a type writes its class name, and later ones write a decimal number
 * instead. The next type to be serialized gets the next number, so the tag state lasts across
 * calls.
 */
extern alias symbian;

using System;
using System.Linq;
using System.Text;
using Xunit;
using DebugCreated = symbian::System.Diagnostics.DebugCreated;
using DebugHandleChanged = symbian::System.Diagnostics.DebugHandleChanged;
using DebugMessage = symbian::System.Diagnostics.DebugMessage;

public class WinformsDebugEventsTests
{
    /// <summary>
    /// Builds a length-prefixed ASCII string: one length byte, then the characters. The cast keeps
    /// only the low eight bits of the length.
    /// </summary>
    private static byte[] Name(string name)
    {
        return new[] { (byte)name.Length }.Concat(Encoding.ASCII.GetBytes(name)).ToArray();
    }

    [Fact]
    public void EventsSerializeTheirClassNameFirstThenItsNumberThenTheirFields()
    {
        var created = new DebugCreated(1, 2, "Button", 3, 4, 5, 6, true);
        // The fields are written in a different order from the constructor arguments: 1, 6, 2,
        // true, 5, 3, 4.
        byte[] fields = Name("Button")
            .Concat(BitConverter.GetBytes(1)).Concat(BitConverter.GetBytes(6)).Concat(BitConverter.GetBytes(2))
            .Concat(BitConverter.GetBytes(true)).Concat(BitConverter.GetBytes(5))
            .Concat(BitConverter.GetBytes(3)).Concat(BitConverter.GetBytes(4)).ToArray();

        Assert.Equal(Name("DebugCreated").Concat(fields), created.Serialize());

        byte[] again = created.Serialize();
        // Reads back the tag from the second serialization, which holds the assigned number as
        // decimal text.
        string number = Encoding.ASCII.GetString(again, 1, again[0]);
        Assert.Equal(Name(number).Concat(fields), again);

        var changed = new DebugHandleChanged(7, 8);
        Assert.Equal(Name("DebugHandleChanged").Concat(BitConverter.GetBytes(7)).Concat(BitConverter.GetBytes(8)), changed.Serialize());
        // Both of these calls come after this type's first use, so their tag is the number one
        // above DebugCreated's.
        Assert.Equal(Name((int.Parse(number) + 1).ToString()), changed.Serialize().Take(1 + changed.Serialize()[0]));
    }

    [Fact]
    public void AnEmptyOrMissingStringIsOneZeroByte()
    {
        byte[] bytes = new DebugMessage(null, "").Serialize();

        // Skipping the tag leaves one zero byte for the null string and one for the empty string.
        Assert.Equal(new byte[] { 0, 0 }, bytes.Skip(1 + bytes[0]));
    }
}
