/*
 * Plain data holders: a text payload and a boolean test outcome.
 */
namespace Bellero.TextScriptAgent.Common
{
    public class CommunicationTestData
    {
        public string Text { get; set; }
    }
    public class CommunicationTestResult
    {
        public bool TestResult { get; set; }
    }
}
