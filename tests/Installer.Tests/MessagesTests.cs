/*
 * Cross-checks the installer's source text against the message XML embedded in the installer
 * assembly.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace Installer.Tests
{
    //
    // Every message tag the installer asks for has its English text
    //
    public class MessagesTests
    {
        [Fact]
        public void EveryTagAskedForHasEnglishText()
        {
            XmlDocument Messages = new XmlDocument();
            Messages.Load(typeof(InstallPath).Assembly.GetManifestResourceStream("Installer.InstallerMessages.xml"));

            string Sources = File.ReadAllText(Path.Combine(Scratch.RepoRoot, "src/ProgramSource/Installer_VS2013/Program.cs")) +
                File.ReadAllText(Path.Combine(Scratch.RepoRoot, "src/ProgramSource/Installer_VS2013/InstallPath.cs"));
            // Captures the first argument of each LocalizedMessageDisplay call that is written as
            // a word-character string literal; calls that pass a variable are not checked.
            MatchCollection Tags = Regex.Matches(Sources, "LocalizedMessageDisplay\\(\"(\\w+)\"");

            // If the call form changed, there would be zero matches and the loop below would pass
            // without checking anything.
            Assert.NotEmpty(Tags);
            foreach (Match Tag in Tags)
            {
                // The path is any root element, then en-US, then the tag. A missing node makes
                // Text null, so the assert fails and names the tag.
                XmlNode Text = Messages.SelectSingleNode("/*/en-US/" + Tag.Groups[1].Value);
                Assert.False(string.IsNullOrWhiteSpace(Text?.InnerText), Tag.Groups[1].Value + " has no en-US text");
            }
        }
    }
}
