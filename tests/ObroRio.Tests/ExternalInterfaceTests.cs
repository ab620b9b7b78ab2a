/*
 * xUnit tests for ExternalInterfaceSerializer. They decode a hand-written invoke that holds every
 * value kind, round-trip an encoded call and a result, and check that an unknown element is
 * refused.
 */
using System;
using System.Collections;
using Xunit;

namespace ObroRio.Tests
{
    /// <summary>
    /// The XML of Flash's ExternalInterface, both ways.
    /// </summary>
    public class ExternalInterfaceTests
    {
        [Fact]
        public void AnInvokeDecodesEveryKindOfValue()
        {
            // The &amp; entity checks that escaped text decodes to a plain ampersand.
            ExternalInterfaceCall call = ExternalInterfaceSerializer.DecodeInvoke(
                "<invoke name=\"SetVideoLayout\" returntype=\"xml\"><arguments>" +
                "<object><property id=\"x\"><string>a &amp; b</string></property><property id=\"visible\"><true/></property></object>" +
                "<number>2.5</number><false/><null/><undefined/>" +
                "<array><property id=\"0\"><string>one</string></property><property id=\"1\"><number>2</number></property></array>" +
                "</arguments></invoke>");

            Assert.Equal("SetVideoLayout", call.FunctionName);
            Hashtable properties = (Hashtable)call.Arguments[0];
            Assert.Equal("a & b", properties["x"]);
            Assert.Equal(true, properties["visible"]);
            // Both null and undefined decode to null, so arguments 3 and 4 compare equal to null.
            Assert.Equal(new object[] { 2.5, false, null, null }, new[] { call.Arguments[1], call.Arguments[2], call.Arguments[3], call.Arguments[4] });
            // Array numbers come back as double, hence 2.0 for <number>2</number>.
            Assert.Equal(new ArrayList { "one", 2.0 }, call.Arguments[5]);
        }

        [Fact]
        public void WhatIsEncodedDecodesToTheSameValues()
        {
            // The int 640 checks the number conversion on the way back, the string array checks
            // the list path, the "<b>" item checks that markup in text is escaped and restored,
            // and the null entry checks the null element.
            Hashtable argument = new Hashtable { { "callid", "7" }, { "width", 640 }, { "list", new[] { "a", "<b>" } }, { "none", null } };

            ExternalInterfaceCall call = ExternalInterfaceSerializer.DecodeInvoke(ExternalInterfaceSerializer.EncodeInvoke("CallEnded", new object[] { argument, false }));

            Hashtable decoded = (Hashtable)call.Arguments[0];
            Assert.Equal("CallEnded", call.FunctionName);
            Assert.Equal("7", decoded["callid"]);
            // An int encoded as a number decodes as double.
            Assert.Equal(640.0, decoded["width"]);
            Assert.Equal(new ArrayList { "a", "<b>" }, decoded["list"]);
            Assert.Null(decoded["none"]);
            Assert.Equal(false, call.Arguments[1]);
            Assert.Equal(true, ExternalInterfaceSerializer.DecodeResult(ExternalInterfaceSerializer.EncodeResult(true)));
            // undefined is accepted as a result and decodes to null.
            Assert.Null(ExternalInterfaceSerializer.DecodeResult("<undefined/>"));
        }

        [Fact]
        public void AnUnknownValueIsRefused()
        {
            // date is not one of the known value elements.
            Assert.Throws<FormatException>(() => ExternalInterfaceSerializer.DecodeResult("<date>today</date>"));
        }
    }
}
