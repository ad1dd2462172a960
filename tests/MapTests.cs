using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace DORRELIO.FindLocation.Tests
{
    /// <summary>/verifyAddress against a map file (issue 4's job that runs without a person).</summary>
    public class MapTests
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public MapTests()
        {
            Directory.CreateDirectory(_folder);
            string map = Path.Combine(_folder, "town.tma");
            File.WriteAllText(map, "ORIGIN 39.1653,-86.5264\n10,N,MAIN,ST,BLOOMINGTON,0,0\n20,N,MAIN,ST,BLOOMINGTON,0,100\n" +
                "30,N,MAIN,ST,BLOOMINGTON,0,200\n5,,KIRKWOOD,AVE,BLOOMINGTON,-150,50\n101,E,3RD,ST,ELLETTSVILLE,300,-100\n");
            ApplicationSettings.Save(new ApplicationSettings { TM5MapFileLocation = map, XMLLocation = _folder });
        }

        private string Verify(string root, params string[][] rows)
        {
            string list = Path.Combine(_folder, "list.xml");
            new XElement(root, rows.Select(row => new XElement("Address",
                new XElement("House", row[0]), new XElement("Direction", row[1]), new XElement("Street", row[2]),
                new XElement("Suffix", row[3]), new XElement("Community", row[4]),
                new XElement("Found"), new XElement("Approximated"), new XElement("AddressFound")))).Save(list);
            using (wfFindLocation form = new wfFindLocation(false, false, false, false, 0, 0, true, list))
            {
                form.Show();
            }
            return Path.Combine(_folder, "list_RESULTS.xml");
        }

        [Fact]
        public void VerifyAddressWritesFoundApproximatedAndTheAddressFoundForEveryRow()
        {
            string results = Verify("AddressesToVerify",
                new[] { "20", "N", "Main", "ST", "Bloomington" },
                new[] { "24", "", "MAIN", "", "BLOOMINGTON" },
                new[] { "1", "", "Nowhere", "RD", "BLOOMINGTON" },
                new[] { "101", "E", "3rd", "ST", "XXX" },
                new[] { "", "", "Kirkwood", "", "Bloomington" });

            string[][] rows = XElement.Load(results).Elements("Address")
                .Select(row => new[] { (string)row.Element("Found"), (string)row.Element("Approximated"), (string)row.Element("AddressFound") }).ToArray();
            Assert.Equal(new[] { "True", "False", "20 N MAIN ST, BLOOMINGTON" }, rows[0]);
            Assert.Equal(new[] { "True", "True", "20 N MAIN ST, BLOOMINGTON" }, rows[1]);
            Assert.Equal(new[] { "False", "False", "" }, rows[2]);
            Assert.Equal(new[] { "True", "False", "101 E 3RD ST, ELLETTSVILLE" }, rows[3]);
            Assert.Equal(new[] { "True", "False", "KIRKWOOD AVE, BLOOMINGTON" }, rows[4]);
        }

        [Fact]
        public void AFileThatIsNotAnAddressListGivesNoResults()
        {
            Assert.False(File.Exists(Verify("Addresses", new[] { "20", "N", "Main", "ST", "Bloomington" })));
        }
    }
}
