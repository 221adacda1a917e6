/*
 * Checks the matching rules one at a time on Source and Target rows. The rules cover how ports and
 * sizes pass through the size map, how a different end type blocks auto-mapping but still counts
 * as a closest match, and how size mappings are built and recovered port by port. The file also
 * checks that a command's CanExecute parses its parameter.
 */
using System.Windows.Input;
using SpecAPI.MappingUtils;
using SpecMap.Commands;
using SpecMap.Utils;
using Xunit;

namespace SpecMap.Tests;

public class RuleTests
{
    /// <summary>
    /// Both lists are shared by every test in this class, so a test that changes a row works on a
    /// Clone.
    /// </summary>
    private static readonly List<SpecMap.Dialogs.MainDialog.SpecsFamilyModel> Source = Setup.Rows(Data.Source);
    private static readonly List<SpecMap.Dialogs.MainDialog.SpecsFamilyModel> Target = Setup.Rows(Data.Target, true);

    [Fact]
    public void PortsAndSizes_MatchThroughTheSizeMapPortByPort()
    {
        var tee = Source.Row("R1").GetSpecComponents()[0];
        var metricTees = Target.Row("MT").GetSpecComponents();

        MappingHelper.MappingAdventure(tee, metricTees, out var found, new MappingXmlFile(), Data.Target);
        // R1's 4x4x2 in tee matches only MT's 100x100x50 mm size; the 80 and 100 mm branches do
        // not fit.
        Assert.Same(metricTees[2], found);

        // Without that third size, no component matches and found is null.
        MappingHelper.MappingAdventure(tee, metricTees.Take(2).ToList(), out found, new MappingXmlFile(), Data.Target);
        Assert.Null(found);
    }

    [Fact]
    public void EndTypes_AnotherEndIsNoAutoMatchButAClosestOne()
    {
        var elbow = Source.Row("E1").Clone();
        var socketWeld = new List<SpecMap.Dialogs.MainDialog.SpecsFamilyModel> { Target.Row("S9"), Target.Row("R9") };
        var mapping = new MappingXmlFile();

        // The elbow differs from S9 only in end type (BW against SW) and from R9 in class.
        MappingHelper.FamilyAutoMappingAdventure(elbow, socketWeld, mapping);

        Assert.Equal("/Resources/Images/SVG/unchanged_dark.svg", elbow.Icon);
        Assert.Empty(mapping.Components.Items);
        var families = MappingHelper.FamilyMappingAdventure(elbow, socketWeld);
        // S9 is still offered as a closest match, while the tee R9 is offered in neither list.
        Assert.Equal([Target.Row("S9")], families.Item1);
        Assert.Empty(families.Item2);
    }

    [Fact]
    public void SizeMappings_PairSourcePortsWithTheTargetsPortsByIndex()
    {
        var tee = Source.Row("R1").GetSpecComponents()[0];
        var metric = Target.Row("MT").GetSpecComponents()[2];
        var mapping = new MappingXmlFile();

        MappingHelper.AddMappingElement(tee, Target.Row("R9").GetSpecComponents()[0], mapping);
        // Both calls use the same source, so a single item must remain, and it holds the second
        // target.
        MappingHelper.AddMappingElement(tee, metric, mapping);

        var item = Assert.Single(mapping.Components.Items);
        Assert.Equal(tee.Ports.Select(p => p.PortId), item.SizeMappings.Select(s => s.PortId));
        Assert.Equal(metric.Ports.Select(p => p.PortId), item.SizeMappings.Select(s => s.PortIdPair));
        Assert.Equal(metric.Ports.Select(p => p.SizeRecordId), item.SizeMappings.Select(s => s.SizeRecordIdPair));
        // The target's ports give the port ids, size record ids and sizes, paired with the
        // source's ports by index.
        Assert.Equal(["100mm", "100mm", "50mm"], item.SizeMappings.Select(s => s.SizePair));

        item.SizeMappings = [];
        // With the list emptied, RecoverSizeMappings rebuilds it from Source and Target alone,
        // giving the source sizes 4, 4, 2 without a unit.
        XmlManager.RecoverSizeMappings(item);
        Assert.Equal(metric.Ports.Select(p => p.PortId), item.SizeMappings.Select(s => s.PortIdPair));
        Assert.Equal(["4", "4", "2"], item.SizeMappings.Select(s => s.Size));
    }

    [Fact]
    public void SizeMappings_NewItemTakesTheTargetUnitAndRecoveryStopsAtTheTargetsPorts()
    {
        var tee = Source.Row("R1").GetSpecComponents()[0];
        var mapping = new MappingXmlFile();

        MappingHelper.AddMappingElement(tee, Target.Row("MT").GetSpecComponents()[2], mapping);
        Assert.Equal(["100mm", "100mm", "50mm"], mapping.Components.Items[0].SizeMappings.Select(s => s.SizePair));

        var elbow = Target.Row("E9").GetSpecComponents()[0];
        var item = new MappingItem { Source = tee, Target = elbow };
        // The two-port elbow against the three-port tee yields two size mappings, one per target
        // port.
        XmlManager.RecoverSizeMappings(item);
        Assert.Equal(elbow.Ports.Select(p => p.PortId), item.SizeMappings.Select(s => s.PortIdPair));
    }

    [Fact]
    public void Commands_CanExecuteParsesTheParameterAsExecuteDoes()
    {
        ICommand command = new MyICommand<int>(_ => { }, value => value == 42);

        // The string "42" is expected to be parsed to the int 42 before the predicate sees it.
        Assert.True(command.CanExecute("42"));
    }
}
