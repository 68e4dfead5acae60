/*
 * Checks that a transfer job definition written to XML reads back the same, and that an element
 * with a wrong name or one bad attribute reads as null instead of throwing.
 */
using System.Xml.Linq;
using Xunit;
using ZenleZa.Quaralix.BackupTransfer;

namespace Backend.Tests;

public class TransferJobDefinitionTests
{
    /// <summary>
    /// One valid job built once; each theory row changes a copy of it.
    /// </summary>
    private static readonly XElement Job = new TransferJobDefinition("/kopie/Firma.bak", true, BackupRetention.DeleteBackupAfterTransfer, "/bin/worker.exe", [1, 2], "/endpoints.txt").ToXElement();

    [Fact]
    public void TheDefinitionRoundTripsThroughXml()
    {
        var definition = TransferJobDefinition.FromXElement(XElement.Parse(Job.ToString()));

        Assert.Equal(Job.ToString(), definition.ToXElement().ToString());
        Assert.Equal(("/kopie/Firma.bak", BackupRetention.DeleteBackupAfterTransfer, "/bin/worker.exe", "/endpoints.txt"),
            (definition.BackupPath, definition.BackupRetention, definition.WorkerPath, definition.EndpointsFilePath));
    }

    [Theory]
    [InlineData("Name", "Other")]
    [InlineData("Version", "2")]
    [InlineData("BackupPath", null)]
    [InlineData("BackupPath", "")]
    [InlineData("BackupRetention", "Keep")]
    [InlineData("BackupRetention", "7")]
    [InlineData("WorkerPath", null)]
    [InlineData("StartupFileContents", "not base64")]
    [InlineData("StartupFileContents", "")]
    [InlineData("BackupOverride", "yes")]
    public void ABadElementGivesNull(string attribute, string value)
    {
        // Copies the element, so the shared Job stays unchanged.
        var element = new XElement(Job);

        if (attribute == "Name")
        {
            element.Name = value;
        }
        else
        {
            // A null value removes the attribute, so those rows test a missing attribute.
            element.SetAttributeValue(attribute, value);
        }

        Assert.Null(TransferJobDefinition.FromXElement(element));
    }
}
