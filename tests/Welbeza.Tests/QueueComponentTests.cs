/*
 * Tests for AL_DAMComponent that build media-processor response XML, pass it to ProcessMessage and
 * check what lands on disk or on the UPDATEASSETPROCESSOR queue. Response and Output build the XML
 * so that the job path, the replaceable path and the default destination all point at one
 * temporary folder per test instance. Most tests then read FILECONVERTEROUTPUT.XML from that
 * folder or from an OUTPUTFOLDERPATH inside it. Several tests send more than one message to the
 * same component to check that a token, destination or error from one message does not carry into
 * the next.
 */
using System;
using System.IO;
using System.Messaging;
using Welbeza.QueueComponents;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// The DAM queue component (001) handed media-processor responses as its queue listener hands
    /// them (ProcessMessage with the message body). The forwarding test needs rabbitmq-server and
    /// MONO_MESSAGING_PROVIDER (test.sh).
    /// </summary>
    public class QueueComponentTests
    {
        /// <summary>
        /// The Guid in "N" format adds 32 hex digits with no hyphens, so each test instance gets
        /// its own folder and result files from other tests cannot satisfy or break its asserts.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "QueueComponentTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One component per instance, reused across the messages within a test, which is what lets
        /// tests check state left over between calls.
        /// </summary>
        private readonly AL_DAMComponent m_Component = new AL_DAMComponent();

        public QueueComponentTests()
        {
            // The folder must exist before the first message, since the result file and the copied
            // files are written into it.
            Directory.CreateDirectory(m_Folder);
        }

        // A media-processor response; Header replaces the whole REQUESTHEADER content when given.
        private string Response(string Handler, string Generator, string Status, string JobDetails, string Body, string Header = null)
        {
            // JobDetails goes inside JOBDETAILS after JOBPATH, and Body follows EXTRAINFORMATION.
            // The C# literal "\\\\mediaserver\\jobs" is the UNC text \\mediaserver\jobs, which
            // later tests use as the prefix of FILENAME values.
            return "<REQUEST><REQUESTHEADER>" + (Header ?? "<TENANTNAME>DemoTenant</TENANTNAME><USERID>12</USERID><SESSIONID>7</SESSIONID><LANGUAGE>en-US</LANGUAGE><SOLUTIONNAME>DAM</SOLUTIONNAME><REQUESTID>900</REQUESTID>")
                + "<REQUESTSTATUS>" + Status + "</REQUESTSTATUS></REQUESTHEADER>"
                + "<EXTRAINFORMATION><JOBDETAILS><JOBHANDLER>" + Handler + "</JOBHANDLER><REQUESTGENERATOR>" + Generator + "</REQUESTGENERATOR><JOBTYPE>CONVERT</JOBTYPE>"
                + "<JOBPATH>" + m_Folder + "</JOBPATH>" + JobDetails + "</JOBDETAILS>"
                + "<FILEPATH><NETWORKPATH>\\\\mediaserver\\jobs</NETWORKPATH><REPLACEABLEPATH>" + m_Folder + "</REPLACEABLEPATH></FILEPATH></EXTRAINFORMATION>"
                + Body + "</REQUEST>";
        }

        private string Output(string FileName)
        {
            // A single OUTPUT whose destination is copied.jpg in the test folder, so a copy test
            // can read the result back from there.
            return "<OUTPUTXML><FILECONVERTEROUTPUT><OUTPUTLIST><OUTPUT FILENAME=\"" + FileName + "\" DESTINATIONFILENAME=\"" + m_Folder + "/copied.jpg\" /></OUTPUTLIST></FILECONVERTEROUTPUT></OUTPUTXML>";
        }

        private string ResultFile()
        {
            // Default result location, because JOBPATH in Response is the test folder.
            return Path.Combine(m_Folder, "FILECONVERTEROUTPUT.XML");
        }

        [Fact]
        public void RenditionResponse_WritesOutputListWithRequestToken()
        {
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "UploadRendition", "DONE", "<REQUESTTOKEN>T-1</REQUESTTOKEN>", Output("\\\\mediaserver\\jobs\\a.jpg")));

            string str_Result = File.ReadAllText(ResultFile());
            // The token from JOBDETAILS is expected straight after the opening FILECONVERTEROUTPUT
            // tag.
            Assert.StartsWith("<FILECONVERTEROUTPUT><REQUESTTOKEN>T-1</REQUESTTOKEN>", str_Result);
            Assert.Contains("FILENAME=\"\\\\mediaserver\\jobs\\a.jpg\"", str_Result);
            Assert.DoesNotContain("<ERRORXML>", str_Result);
        }

        [Fact]
        public void IllustratorResponseOnOtherNetwork_CopiesFilesIntoOutputFolder()
        {
            // The source sits in the test folder, which is the REPLACEABLEPATH, so FILENAME
            // \\mediaserver\jobs/a.ai.jpg can only be found if the network prefix is swapped for
            // that folder.
            File.WriteAllText(Path.Combine(m_Folder, "a.ai.jpg"), "image");
            string str_Out = Path.Combine(m_Folder, "out");
            Directory.CreateDirectory(str_Out);
            // The lambda varies only the NETWORKPATH in the nested FILEPATH, so the same response
            // can be sent once with a working prefix and once with an empty one.
            Func<string, string> obj_Response = NetworkPath => Response("Illustrator", "OTHER", "DONE",
                "<FILEPATH><NETWORKPATH>" + NetworkPath + "</NETWORKPATH><REPLACEABLEPATH>" + m_Folder + "</REPLACEABLEPATH></FILEPATH>"
                + "<EXTRAINFORMATION><ISMEDIAPROCESSORONSAMENETWORK>FALSE</ISMEDIAPROCESSORONSAMENETWORK><OUTPUTFOLDERPATH>" + str_Out + "</OUTPUTFOLDERPATH></EXTRAINFORMATION>",
                Output("\\\\mediaserver\\jobs/a.ai.jpg"));

            m_Component.ProcessMessage(obj_Response("\\\\mediaserver\\jobs"));
            Assert.Equal("image", File.ReadAllText(Path.Combine(str_Out, "a.ai.jpg")));
            // Here the result file goes to OUTPUTFOLDERPATH, not to the job folder.
            Assert.DoesNotContain("<ERRORXML>", File.ReadAllText(Path.Combine(str_Out, "FILECONVERTEROUTPUT.XML")));

            // An empty network path makes the path swap throw: the exception text is written.
            m_Component.ProcessMessage(obj_Response(""));
            Assert.Contains("<ERRORXML>", File.ReadAllText(Path.Combine(str_Out, "FILECONVERTEROUTPUT.XML")));
            // An error must be reported, but not as the Success text.
            Assert.DoesNotContain("<ERRORXML>Success</ERRORXML>", File.ReadAllText(Path.Combine(str_Out, "FILECONVERTEROUTPUT.XML")));

            // On the same network an output without any element is written as it came.
            m_Component.ProcessMessage(Response("Illustrator", "OTHER", "DONE", "<FILEPATH><NETWORKPATH>\\\\mediaserver\\jobs</NETWORKPATH><REPLACEABLEPATH>" + m_Folder
                + "</REPLACEABLEPATH></FILEPATH><EXTRAINFORMATION><OUTPUTFOLDERPATH>" + str_Out + "</OUTPUTFOLDERPATH></EXTRAINFORMATION>", "<OUTPUTXML>no files</OUTPUTXML>"));
            // The file holds only the inner text of OUTPUTXML, with no FILECONVERTEROUTPUT
            // wrapper.
            Assert.Equal("no files", File.ReadAllText(Path.Combine(str_Out, "FILECONVERTEROUTPUT.XML")));
        }

        [Fact]
        public void CatalogerResponse_ForwardedToUpdateAssetProcessorQueue()
        {
            // Ticks give each forwarded message its own REQUESTID, which the queue message's label
            // is later matched against.
            Func<string, string, string> obj_Forward = (JobDetails, FileName) =>
            {
                string str_RequestID = DateTime.Now.Ticks.ToString();
                m_Component.ProcessMessage(Response("MEDIACONVERTER", "CATALOGER", "DONE", JobDetails, Output(FileName), "<TENANTNAME>DemoTenant</TENANTNAME><USERID>12</USERID><SESSIONID>7</SESSIONID><LANGUAGE>en-US</LANGUAGE><SOLUTIONNAME>DAM</SOLUTIONNAME><REQUESTID>" + str_RequestID + "</REQUESTID>"));

                MessageQueue obj_Queue = new MessageQueue(@".\private$\UPDATEASSETPROCESSOR");
                // The body is read back as a string with the XML formatter.
                obj_Queue.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
                // Receive with a timeout throws a MessageQueueException if nothing arrives within
                // 10 seconds, so a missing forward fails the test rather than hanging it.
                Message obj_Message = obj_Queue.Receive(TimeSpan.FromSeconds(10));
                // Messages with other labels, such as those left by earlier runs, are received and
                // dropped until this request's message comes.
                while (obj_Message.Label != str_RequestID)
                {
                    obj_Message = obj_Queue.Receive(TimeSpan.FromSeconds(10));
                }
                string str_Message = (string)obj_Message.Body;
                Assert.Contains("<REQUESTID>" + str_RequestID + "</REQUESTID>", str_Message);
                Assert.Contains("<REQUESTGENERATOR>CATALOGER</REQUESTGENERATOR>", str_Message);
                // The asserts use the INPUTXML content of the forwarded body.
                return ALCommon.GetInnerValue(ref str_Message, "<INPUTXML>", "</INPUTXML>");
            };
            Assert.Contains("FILENAME=\"thumb.jpg\"", obj_Forward("", "thumb.jpg"));
            // A cataloger response goes to the queue only, so no result file should appear in the
            // job folder.
            Assert.False(File.Exists(ResultFile()));

            // Output files that could not be copied from the other network are not forwarded as the output.
            string str_Body = obj_Forward("<ISMEDIAPROCESSORONSAMENETWORK>FALSE</ISMEDIAPROCESSORONSAMENETWORK>", "\\\\mediaserver\\jobs/missing.jpg");
            // The forwarded body carries the copy error in place of the missing file.
            Assert.Contains("<ERRORXML>Error in transfering files to output folder</ERRORXML>", str_Body);
            Assert.DoesNotContain("missing.jpg", str_Body);
        }

        [Fact]
        public void IntermediateFile_GeneratesThumbnailAtDestination()
        {
            // The intermediate file's content is what the thumbnail at DESTINATIONFILEPATH is
            // checked against.
            File.WriteAllText(Path.Combine(m_Folder, "intermediate.png"), "png");
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "CATALOGER", "DONE",
                "<ISINTERMIDIATEFILE>TRUE</ISINTERMIDIATEFILE><ISMEDIAPROCESSORONSAMENETWORK>TRUE</ISMEDIAPROCESSORONSAMENETWORK><DESTINATIONFILEPATH>" + m_Folder + "/thumb.jpg</DESTINATIONFILEPATH>",
                Output(m_Folder + "/intermediate.png")));

            Assert.Equal("png", File.ReadAllText(Path.Combine(m_Folder, "thumb.jpg")));
        }

        [Fact]
        public void MessageWithoutNetworkFlag_ThumbnailAtItsOwnDestination()
        {
            File.WriteAllText(Path.Combine(m_Folder, "intermediate.png"), "png");
            // str_Flag.Length names the destination: the TRUE flag is 67 characters, giving
            // thumb67.jpg, and the empty flag gives thumb0.jpg, the file that is checked.
            foreach (string str_Flag in new[] { "<ISMEDIAPROCESSORONSAMENETWORK>TRUE</ISMEDIAPROCESSORONSAMENETWORK>", "" })
                m_Component.ProcessMessage(Response("MEDIACONVERTER", "CATALOGER", "DONE", "<ISINTERMIDIATEFILE>TRUE</ISINTERMIDIATEFILE>" + str_Flag
                    + "<DESTINATIONFILEPATH>" + m_Folder + "/thumb" + str_Flag.Length + ".jpg</DESTINATIONFILEPATH>", Output(m_Folder + "/intermediate.png")));

            Assert.Equal("png", File.ReadAllText(Path.Combine(m_Folder, "thumb0.jpg")));

            // A message without a destination does not take the previous message's destination.
            File.WriteAllText(Path.Combine(m_Folder, "intermediate.png"), "other");
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "CATALOGER", "DONE", "<ISINTERMIDIATEFILE>TRUE</ISINTERMIDIATEFILE>", Output(m_Folder + "/intermediate.png")));
            // thumb0.jpg must still hold the first content, meaning the destination from the
            // previous message was not reused.
            Assert.Equal("png", File.ReadAllText(Path.Combine(m_Folder, "thumb0.jpg")));
        }

        [Fact]
        public void ErrorStatus_WritesProcessorErrorWithRequestToken()
        {
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "OTHER", "ERROR", "<REQUESTTOKEN>T-2</REQUESTTOKEN>", "<ERRORXML>conversion failed</ERRORXML>"));

            // With ERROR status the whole file is the token plus the processor's ERRORXML, with no
            // output list.
            Assert.Equal("<FILECONVERTEROUTPUT><REQUESTTOKEN>T-2</REQUESTTOKEN><ERRORXML>conversion failed</ERRORXML></FILECONVERTEROUTPUT>", File.ReadAllText(ResultFile()));
        }

        [Fact]
        public void SameNetworkFalse_CopiesFiles_ReportsFailedCopy_AndLaterJobIsClean()
        {
            File.WriteAllText(Path.Combine(m_Folder, "a.jpg"), "image");
            // Lowercase "false" must still trigger the copy to DESTINATIONFILENAME.
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "OTHER", "DONE", "<ISMEDIAPROCESSORONSAMENETWORK>false</ISMEDIAPROCESSORONSAMENETWORK>", Output("\\\\mediaserver\\jobs/a.jpg")));
            Assert.Equal("image", File.ReadAllText(Path.Combine(m_Folder, "copied.jpg")));
            Assert.DoesNotContain("<ERRORXML>", File.ReadAllText(ResultFile()));

            m_Component.ProcessMessage(Response("MEDIACONVERTER", "OTHER", "DONE", "<ISMEDIAPROCESSORONSAMENETWORK>FALSE</ISMEDIAPROCESSORONSAMENETWORK>", Output("\\\\mediaserver\\jobs/missing.jpg")));
            // A FILENAME that does not exist under the replaced path yields the transfer error.
            Assert.Contains("<ERRORXML>Error in transfering files to output folder</ERRORXML>", File.ReadAllText(ResultFile()));

            m_Component.ProcessMessage(Response("MEDIACONVERTER", "OTHER", "DONE", "", Output("b.jpg")));
            // A later message with no flag and no failure must not repeat the earlier error.
            Assert.DoesNotContain("<ERRORXML>", File.ReadAllText(ResultFile()));
        }

        [Fact]
        public void MissingHeaderNode_WritesNothing()
        {
            // The header lacks TENANTNAME.
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "OTHER", "DONE", "", Output("a.jpg"), "<USERID>12</USERID><SESSIONID>7</SESSIONID><LANGUAGE>en-US</LANGUAGE><SOLUTIONNAME>DAM</SOLUTIONNAME><REQUESTID>900</REQUESTID>"));

            Assert.False(File.Exists(ResultFile()));
            // A rejected header leaves the component flagged for initialization.
            Assert.True(m_Component.IntitializationRequired);
        }

        [Fact]
        public void MessageWithoutRequestToken_DoesNotTakeThePreviousMessagesToken()
        {
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "OTHER", "DONE", "<REQUESTTOKEN>T-3</REQUESTTOKEN>", Output("a.jpg")));
            m_Component.ProcessMessage(Response("MEDIACONVERTER", "OTHER", "DONE", "", Output("b.jpg")));

            string str_Result = File.ReadAllText(ResultFile());
            // The second message has no token, so the token element must be empty rather than T-3.
            Assert.StartsWith("<FILECONVERTEROUTPUT><REQUESTTOKEN></REQUESTTOKEN>", str_Result);
            Assert.Contains("b.jpg", str_Result);
        }
    }
}
