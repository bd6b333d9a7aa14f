/*
 * Each test logs in to a fresh stub controller and works through the session's SymbolsIO. The
 * tests check the browsed roots and fields, the values read, written and forced, and the rules
 * Parse applies. They also check that unloading the user program shuts the service off. ByName
 * turns results into name-to-text maps, so assertions do not depend on order.
 */
using System.Globalization;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using Xunit;

namespace PlcCommunicationLibrary.Tests;

/// <summary>Browse, read, write and force variables through the session's SymbolsIO.</summary>
public class SymbolTests
{
    readonly PLCCommunicationLibrary library = new();

    /// <summary>
    /// Trailing NUL characters are trimmed, so a STRING(16) value compares as its text alone.
    /// Duplicate names would make ToDictionary throw.
    /// </summary>
    static Dictionary<string, string> ByName(IEnumerable<VariableValue> values) => values.ToDictionary(x => x.Variable.Name, x => x.ToString().TrimEnd('\0'));

    [Fact]
    public async Task BrowseGivesRootsOfBothAreasAndAStructuresFields()
    {
        await using var stub = await Controller.Start();
        var symbols = (await library.Login(stub)).SymbolsIO;

        var roots = (await symbols.GetVariables()).ToList();
        var fields = await roots.Single(x => x.Name == "Motor").GetChildren();

        // The system-area root comes first, so Motor sits at index 5. Its 6-byte length matches
        // its fields: REAL Rpm (4) plus UINT Mode (2).
        Assert.Equal([("PLC~Cycle", "UDINT", TypeKind.UINTEGER, 4UL, AreaKind.SystemArea), ("Counter", "INT", TypeKind.SINTEGER, 2UL, AreaKind.UserArea),
                      ("Speed", "REAL", TypeKind.FLOAT, 4UL, AreaKind.UserArea), ("Flag", "BOOL", TypeKind.BOOL, 1UL, AreaKind.UserArea),
                      ("Text", "STRING(16)", TypeKind.STRING, 16UL, AreaKind.UserArea), ("Motor", "MOTOR_T", TypeKind.OPAQUE, 6UL, AreaKind.UserArea),
                      ("Log", "STRING(4096)", TypeKind.STRING, 4096UL, AreaKind.UserArea)],
                     roots.Select(x => (x.Name, x.TypeName, x.Kind, x.TypeLength, x.Area)));
        Assert.Equal([("Rpm", "REAL", false), ("Mode", "UINT", false)], fields.Select(x => (x.Name, x.TypeName, x.HasFields)));
        // Motor is the only root that this test shows has fields.
        Assert.True(roots[5].HasFields);
    }

    [Fact]
    public async Task ReadGivesTheControllersValuesOfRootsAndFields()
    {
        await using var stub = await Controller.Start();
        var symbols = (await library.Login(stub)).SymbolsIO;
        var roots = (await symbols.GetVariables()).ToList();

        // Log alone is larger than one request's read buffer.
        var values = ByName(await symbols.ReadValues([.. roots.Where(x => !x.HasFields), .. await roots[5].GetChildren()],
                                                     new CancellationTokenSource(Controller.Timeout).Token));

        // The expected text shows the formats: REAL reads as "1.5" and BOOL as lowercase "true".
        Assert.Equal(new Dictionary<string, string> { ["PLC~Cycle"] = "10", ["Counter"] = "42", ["Speed"] = "1.5", ["Flag"] = "true", ["Text"] = "hello", ["Log"] = "started", ["Rpm"] = "1500", ["Mode"] = "3" }, values);
    }

    [Fact]
    public async Task WrittenValuesOfBothAreasReadBack()
    {
        // Floats keep the dotted form when the number culture has a decimal comma and the UI one a dot.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        await using var stub = await Controller.Start();
        var symbols = (await library.Login(stub)).SymbolsIO;
        var roots = (await symbols.GetVariables()).ToDictionary(x => x.Name);
        // Motor's children come back as Rpm then Mode, so index 1 is Mode.
        var mode = (await roots["Motor"].GetChildren())[1];

        await symbols.WriteValues([roots["PLC~Cycle"].Parse("25"), roots["Counter"].Parse("-7"), roots["Speed"].Parse("2.25"),
                                   roots["Flag"].Parse("false"), roots["Text"].Parse("abc"), mode.Parse("5")]);
        // This single write comes after the batch one, so Counter ends at 8, not -7.
        await symbols.WriteValue(roots["Counter"].Parse("8"));

        // Motor is set only through its Mode field, and that field reads back on its own.
        Assert.Equal(new Dictionary<string, string> { ["PLC~Cycle"] = "25", ["Counter"] = "8", ["Speed"] = "2.25", ["Flag"] = "false", ["Text"] = "abc", ["Mode"] = "5" },
                     ByName(await symbols.ReadValues([roots["PLC~Cycle"], roots["Counter"], roots["Speed"], roots["Flag"], roots["Text"], mode])));
    }

    [Fact]
    public async Task ForcedValuesComeBackTyped()
    {
        await using var stub = await Controller.Start();
        var symbols = (await library.Login(stub)).SymbolsIO;
        var roots = (await symbols.GetVariables()).ToList();
        var rpm = (await roots[5].GetChildren())[0];

        // The list forces two roots and the Rpm field of Motor.
        await symbols.SetForceList([roots[0].Parse("99"), roots[1].Parse("100"), rpm.Parse("750.5")]);
        // Only the roots are passed in, yet the forced Rpm field still comes back.
        var forced = (await symbols.GetForceList(roots)).ToList();

        Assert.Equal(new Dictionary<string, string> { ["PLC~Cycle"] = "99", ["Counter"] = "100", ["Rpm"] = "750.5" }, ByName(forced));
        Assert.Equal([TypeKind.UINTEGER, TypeKind.SINTEGER, TypeKind.FLOAT], forced.Select(x => x.Variable.Kind));
        // Forcing leaves the read value alone: Counter still reads the stub's 42.
        Assert.Equal("42", ByName(await symbols.ReadValues([roots[1]]))["Counter"]);
    }

    [Fact]
    public async Task ParseRejectsWhatTheTypeCannotHold()
    {
        await using var stub = await Controller.Start();
        var roots = (await (await library.Login(stub)).SymbolsIO.GetVariables()).ToDictionary(x => x.Name);

        // 40000 is above the INT maximum of 32767, so it is a range error. The 4.5 below is no
        // integer, so it is a type error.
        Assert.Equal(Strings.PlcCommValidationWrongRange, Assert.Throws<ValidationException>(() => roots["Counter"].Parse("40000")).Message);
        Assert.Equal(Strings.PlcCommValidationWrongType, Assert.Throws<ValidationException>(() => roots["Counter"].Parse("4.5")).Message);
        Assert.Equal(Strings.PlcCommValidationWrongType, Assert.Throws<ValidationException>(() => roots["Flag"].Parse("yes")).Message);
        // "seventeen letters" has 17 characters, one more than STRING(16) holds.
        Assert.Equal(Strings.PlcCommValidationWrongRange, Assert.Throws<ValidationException>(() => roots["Text"].Parse("seventeen letters")).Message);
        // Motor is an opaque structure, so no single text value fits it.
        Assert.Equal(Strings.PlcCommValidationWrongType, Assert.Throws<ValidationException>(() => roots["Motor"].Parse("1")).Message);
        Assert.Equal("2.5", roots["Speed"].Parse("2.5").ToString());
#pragma warning disable CS0618
        // TryParse is marked obsolete, which is why warning CS0618 is switched off. For a blank
        // string it returns false and gives back null.
        Assert.False(roots["Text"].TryParse(" ", out var blank));
#pragma warning restore CS0618
        Assert.Null(blank);
    }

    [Fact]
    public async Task UnloadedProgramMakesTheServiceUnavailable()
    {
        await using var stub = await Controller.Start();
        var session = await library.Login(stub);
        var counter = (await session.SymbolsIO.GetVariables()).ElementAt(1);

        // Counter is fetched before the unload, so the later write still has a variable to send.
        await session.HotReload.UnloadUserProgramm(Controller.Timeout, default);

        await Assert.ThrowsAsync<ServiceUnavailableException>(() => session.SymbolsIO.GetVariables());
        await Assert.ThrowsAsync<ServiceUnavailableException>(() => session.SymbolsIO.WriteValues([counter.Parse("1")]));
    }
}
