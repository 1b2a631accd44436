/*
 * Tests for the profile editor plug-in's serializable profile model, its validation rules, the
 * summary view model and two editing view models. A Management document is serialized to XML,
 * checked against the embedded schema and deserialized back. IsValidProfile is driven from a
 * known-good profile, breaking one rule at a time so that each refusal message can be matched. The
 * view model tests check how selection lists map algorithm numbers to names, and how the subnet
 * dialog edits a shared list and sets the static change flag.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using DigitalFenceProfileEditor;
using DigitalFenceProfileEditor.Helper.Converters;
using DigitalFenceProfileEditor.Model;
using DigitalFenceProfileEditor.Properties;
using DigitalFenceProfileEditor.ViewModel;
using ProfileEditorCommons;
using Xunit;

namespace DigitalFence.Tests
{
    /// <summary>
    /// The Digital Fence plug-in's model and rules (the plug-in class itself needs WPF).
    /// </summary>
    public class PluginModelTests
    {
        /// <summary>
        /// The schema comes from the plug-in's resources. Validate with a null handler throws
        /// XmlSchemaValidationException on the first error instead of collecting errors.
        /// </summary>
        private static void ValidateAgainstSchema(XmlDocument document)
        {
            document.Schemas.Add(XmlSchema.Read(new StringReader(Resources.DigitalFenceProfileSchema), null));
            document.Validate(null);
        }

        /// <summary>A profile that passes every rule.</summary>
        private static Profile ValidProfile()
        {
            // A new Profile fails the only-secure rule. One allowed authentication algorithm, one
            // allowed cipher, wired access off and one work network using those same values make
            // it pass.
            var profile = new Profile();
            profile.Network.AllowedAuthenticationAlgorithms.Add(3);
            profile.Network.AllowedCipherAlgorithms.Add(4);
            profile.Network.AllowWiredNetwork = false;
            profile.Network.WorkWirelessNetwork.Add(new WirelessData { Name = "Office", SSID = "Office", AuthenticationAlgorithm = 3, CipherAlgorithm = 4, SecurityEnabled = true });
            return profile;
        }

        /// <summary>
        /// Asserts the refusal and returns the message, so callers can compare it with the resource
        /// string for the broken rule.
        /// </summary>
        private static string Refusal(Profile profile)
        {
            string message;
            Assert.False(profile.IsValidProfile(out message));
            return message;
        }

        [Fact]
        public void NewProfile_SerializesToTheSchemaAndLoadsBack()
        {
            var management = new Management();
            Profile profile = management.ManagedElement.Profile;
            profile.Network = ValidProfile().Network;
            profile.Network.SSIDBlacklist = "linksys|default";
            profile.Network.DomainSuffix.AllowCheck = true;
            profile.Network.DomainSuffix.SuffixList.Add("corp.example");
            profile.Network.DNSServers.DNSList.Add("10.0.0.53");
            profile.Network.IPSubnets.SubnetsList.Add(new Subnet { NetworkAddress = "10.218.76.0", Mask = "255.255.252.0" });
            profile.CustomAction.LibrariesPath.Add("/opt/actions");
            profile.Time.S3SleepDurationSeconds = 1200;

            // The serialized document is checked against the schema before it is loaded back, so
            // the round trip covers both the XML shape and the values.
            XmlDocument document = Utils.Serialize(management);
            ValidateAgainstSchema(document);
            Management loaded = Management.Create(document);

            Assert.Equal(management.PluginVersion, loaded.PluginVersion);
            // Create fills in this fixed component ID whatever the profile holds.
            Assert.Equal("e8c6bb4d-eda0-4859-bc7a-197cf252cf88", loaded.ManagedElement.ComponentID);
            Profile back = loaded.ManagedElement.Profile;
            Assert.False(back.Network.AllowWiredNetwork);
            Assert.Equal("linksys|default", back.Network.SSIDBlacklist);
            Assert.Equal(new[] { 3 }, back.Network.AllowedAuthenticationAlgorithms);
            Assert.Equal("Office", Assert.Single(back.Network.WorkWirelessNetwork).SSID);
            Assert.True(back.Network.DomainSuffix.AllowCheck);
            Assert.Equal("corp.example", Assert.Single(back.Network.DomainSuffix.SuffixList));
            Assert.Equal("10.0.0.53", Assert.Single(back.Network.DNSServers.DNSList));
            Assert.Equal("255.255.252.0", Assert.Single(back.Network.IPSubnets.SubnetsList).Mask);
            Assert.Equal("/opt/actions", Assert.Single(back.CustomAction.LibrariesPath));
            Assert.Equal(1200, back.Time.S3SleepDurationSeconds);
            string message;
            Assert.True(back.IsValidProfile(out message));
        }

        [Fact]
        public void Schema_RefusesADocumentOfAnotherShape()
        {
            XmlDocument document = Utils.Serialize(new Management());
            XmlNode time = document.SelectSingleNode("/Management/ManagedElement/Profile/Time");
            // Removing a required element is enough to break the schema.
            time.ParentNode.RemoveChild(time);
            Assert.Throws<XmlSchemaValidationException>(() => ValidateAgainstSchema(document));

            document = new XmlDocument();
            // This document has the wrong root content, with Profile directly under Management,
            // and is refused too.
            document.LoadXml("<Management version=\"1.0.0.0\"><Profile /></Management>");
            Assert.Throws<XmlSchemaValidationException>(() => ValidateAgainstSchema(document));
        }

        [Fact]
        public void OutOfRangeSleepDuration_IsRefused()
        {
            var time = new Time();
            // The setter throws on a value past MAXDURATION and leaves the previous value, here
            // the default, in place.
            Assert.Throws<InvalidProfileException>(() => time.S3SleepDurationSeconds = Time.MAXDURATION + 1);
            Assert.Equal(Time.DEFAULTDURATION, time.S3SleepDurationSeconds);

            XmlDocument document = Utils.Serialize(new Management());
            document.SelectSingleNode("//S3SleepDurationSeconds").InnerText = "100";
            // The same range check runs during deserialization. XmlSerializer wraps the setter's
            // exception in InvalidOperationException, so the cause is found as InnerException.
            var error = Assert.Throws<InvalidOperationException>(() => Management.Create(document));
            Assert.IsType<InvalidProfileException>(error.InnerException);
        }

        [Fact]
        public void IsValidProfile_AppliesTheNetworkRules()
        {
            Assert.Equal(Resources.AllowOnlySecureNetworkCheck, Refusal(new Profile()));

            Profile profile = ValidProfile();
            profile.Network.AllowWiredNetwork = true;
            profile.Network.CheckDomainController = false;
            // When the wired network is allowed and the domain controller check is off, the next
            // failure asks for some other wired check.
            Assert.Equal(Resources.AllowWiredNetworkConnectionCheckListError, Refusal(profile));
            profile.Network.IPSubnets.AllowCheck = true;
            // Turning on the subnet check with an empty SubnetsList moves the refusal on to the
            // empty-list message, named after that property.
            Assert.Equal(string.Format(Resources.ListCantBeEmpty, "SubnetsList"), Refusal(profile));

            profile = ValidProfile();
            profile.Network.WorkWirelessNetwork.Clear();
            Assert.Equal(Resources.WirelessWorkNetworkEmpty, Refusal(profile));

            profile = ValidProfile();
            profile.Network.AllowedAuthenticationAlgorithms.Add(5);
            Assert.Equal(Resources.InvalidAuthenticationAlgorithm, Refusal(profile));

            profile = ValidProfile();
            profile.Network.AllowedCipherAlgorithms.Add(3);
            Assert.Equal(Resources.InvalidCipherAlgorithm, Refusal(profile));

            profile = ValidProfile();
            // A whitespace-only name makes the work network invalid, not just an empty one.
            profile.Network.WorkWirelessNetwork[0].Name = " ";
            Assert.Equal(Resources.InvalidWirelessData, Refusal(profile));

            profile = ValidProfile();
            profile.Network.DomainSuffix.SuffixList.Add("not a suffix");
            Assert.Equal(string.Format(Resources.InvalidDomainSuffix, "not a suffix"), Refusal(profile));

            profile = ValidProfile();
            // Two-part addresses such as "10.1" are refused as DNS servers, and the two-part mask
            // "255.0" is refused the same way below.
            profile.Network.DNSServers.DNSList.Add("10.1");
            Assert.Equal(Resources.InvalidDNS, Refusal(profile));

            profile = ValidProfile();
            profile.Network.IPSubnets.SubnetsList.Add(new Subnet { NetworkAddress = "10.0.0.0", Mask = "255.0" });
            Assert.Equal(string.Format(Resources.InvalidMask, "255.0"), Refusal(profile));

            // With home zone detection off, the only-secure rule no longer needs algorithms.
            profile = ValidProfile();
            profile.Network.AllowedAuthenticationAlgorithms.Clear();
            profile.Network.HomeZoneDetectionEnabled = false;
            string message;
            Assert.True(profile.IsValidProfile(out message));
        }

        [Fact]
        public void IsValidProfile_RefusesAnInvalidPathCharacter()
        {
            Profile profile = ValidProfile();
            // Takes a character from the platform's own invalid-path set, so the test does not
            // depend on which characters that set holds.
            char invalid = Path.GetInvalidPathChars()[0];
            profile.CustomAction.LibrariesPath.Add("/opt" + invalid);

            Assert.Equal(string.Format(Resources.InvalidCharInPath, invalid), Refusal(profile));
        }

        [Fact]
        public void Summaries_DescribeTheProfile()
        {
            // The summary reads the profile through the model, so changes made to the profile
            // afterwards show in later reads.
            var model = new DigitalFencePluginModel();
            Profile profile = model.Profile.Management.ManagedElement.Profile;
            profile.Network = ValidProfile().Network;
            profile.Network.SSIDBlacklist = "linksys|default";
            profile.Time.S3SleepDurationSeconds = 1200;
            var summary = new DigitalFencePluginSummaryViewModel { Model = model };

            Assert.Contains(string.Format(Resources.WorkZoneDetection, Resources.Enabled), summary.WorkZoneSuumary);
            // Authentication value 3 is shown as "WPA", indented by a tab under the work zone
            // heading.
            Assert.Contains("\t" + string.Format(Resources.SecurityType, "WPA"), summary.WorkZoneSuumary);
            Assert.Contains(string.Format(Resources.AllowWiredNetwork, Resources.Disabled), summary.WorkZoneSuumary);
            Assert.Contains("\tAES CCMP", summary.HomeZoneSummary);
            // The blacklist is stored separated by "|" and shown with spaces around each
            // separator.
            Assert.Equal("linksys | default", summary.SSIDBlacklistSummary);
            // 1200 seconds appear as 20, so the summary divides by 60 and uses the resource's
            // unit.
            Assert.Contains(string.Format(Resources.S3SleepDuration, 20, Resources.S3SleepDurationUnit), summary.TimeSummary);
            // With no libraries set, the custom-action summary is the NA text on a single line.
            Assert.Equal(string.Format(Resources.LibrariesPath, Resources.NA) + "\n", summary.CustomActionSummary);

            profile.Network.HomeZoneDetectionEnabled = false;
            profile.Time.PeriodicWakeEnabled = false;
            profile.Network.SSIDBlacklist = string.Empty;
            // With detection off, the home zone summary shrinks to one line saying it is disabled.
            // The periodic wake summary and the empty blacklist behave the same way below.
            Assert.Equal(string.Format(Resources.HomeZoneDetection, Resources.Disabled) + "\n", summary.HomeZoneSummary);
            Assert.Equal(string.Format(Resources.PeriodicWake, Resources.Disabled) + "\n", summary.TimeSummary);
            Assert.Equal(Resources.NA, summary.SSIDBlacklistSummary);
        }

        [Fact]
        public void ListSelection_MovesAlgorithmsAndKeepsTheNumberList()
        {
            var numbers = new ObservableCollection<int> { 3 };
            var selection = new ListSelectionViewModel
            {
                IntStringDictionary = AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary,
                AlgorithmsList = numbers
            };
            // Target holds the names of the numbers already in the list, and Source holds the
            // remaining names from the dictionary, so a name is never in both.
            Assert.Equal(new[] { "WPA" }, selection.Target);
            Assert.DoesNotContain("WPA", selection.Source);

            selection.SourceItemSelected = "WPA2-Personal";
            // Adding moves the selected name from Source to Target and appends its number, 7, to
            // the shared collection. Afterwards the add command can no longer run.
            selection.AddButtonCommand.Execute(null);
            Assert.Equal(new[] { 3, 7 }, numbers);
            Assert.Contains("WPA2-Personal", selection.Target);
            Assert.DoesNotContain("WPA2-Personal", selection.Source);
            Assert.False(selection.AddButtonCommand.CanExecute(null));

            selection.TargetItemSelected = "WPA";
            // Removing takes the number out of the collection and puts the name back into Source.
            selection.RemoveButtonCommand.Execute(null);
            Assert.Equal(new[] { 7 }, numbers);
            Assert.Contains("WPA", selection.Source);
        }

        [Fact]
        public void SubnetDialog_EditsInPlaceAddsOnTopAndDropsDuplicates()
        {
            var office = new Subnet { NetworkAddress = "10.0.0.0", Mask = "255.0.0.0" };
            var lab = new Subnet { NetworkAddress = "192.168.1.0", Mask = "255.255.255.0" };
            var subnets = new ObservableCollection<Subnet> { office, lab };
            // IsProfileChanged is static and shared by all models, so it is reset before the edits
            // it is meant to detect.
            DigitalFencePluginModel.IsProfileChanged = false;

            // Editing an existing candidate changes that object in place and keeps its position in
            // the list.
            new IPSubnetsInputControlViewModel { SubnetsList = subnets, CandidateSubnet = office, NetworkAddress = "10.1.0.0", Mask = "255.255.0.0" }.OKButtonCommand.Execute(null);
            Assert.Equal(new[] { "10.1.0.0", "192.168.1.0" }, subnets.Select(s => s.NetworkAddress));
            Assert.Equal("255.255.0.0", office.Mask);
            Assert.True(DigitalFencePluginModel.IsProfileChanged);

            // Values that duplicate another entry, here the lab subnet, are dropped, and the
            // candidate keeps its earlier address.
            new IPSubnetsInputControlViewModel { SubnetsList = subnets, CandidateSubnet = office, NetworkAddress = "192.168.1.0", Mask = "255.255.255.0" }.OKButtonCommand.Execute(null);
            Assert.Equal("10.1.0.0", office.NetworkAddress);

            new IPSubnetsInputControlViewModel { SubnetsList = subnets, CandidateSubnet = new Subnet(), NetworkAddress = "172.16.0.0", Mask = "255.240.0.0" }.OKButtonCommand.Execute(null);
            new IPSubnetsInputControlViewModel { SubnetsList = subnets, CandidateSubnet = new Subnet(), NetworkAddress = "172.16.0.0", Mask = "255.240.0.0" }.OKButtonCommand.Execute(null);
            // A new subnet is inserted at the top, and adding the same values again is ignored,
            // which leaves three entries.
            Assert.Equal(new[] { "172.16.0.0", "10.1.0.0", "192.168.1.0" }, subnets.Select(s => s.NetworkAddress));
        }
    }
}
