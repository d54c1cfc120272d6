/*
 * Decodes one received DNS/mDNS packet: a 12-byte header of six big-endian 16-bit fields, then the
 * question, answer, authority and additional sections in that order. Parse walks one index through
 * the buffer and hands it by reference to each question or record parser, so each entry starts
 * where the previous one stopped. Results land in the public counts and lists, so an instance is
 * filled once by Parse and then read.
 */
using System;
using System.Collections.Generic;

namespace NorvoRo.Loadbank.MDNS
{
    public class DNSMessage : aMDNSbase
    {
        /// <summary>
        /// Keeps the buffer passed to Parse as given, including any bytes past the received length.
        /// </summary>
        public byte[] _ogDATA = new byte[0];

        public UInt16 TransactionID = 0;
        public UInt16 Flags = 0;
        public UInt16 QuestionCount = 0;
        public UInt16 AnswerCount = 0;
        public UInt16 AuthRRCount = 0;
        public UInt16 AdditionalRRCount = 0;
        public List<DNSQuestion> Questions = new List<DNSQuestion>();
        public List<DNSAnswer> Answers = new List<DNSAnswer>();
        public List<DNSAnswer> AuthAnswers = new List<DNSAnswer>();
        public List<DNSAnswer> AdditionalAnswers = new List<DNSAnswer>();

        /// <summary>
        /// MaxLength is the count of valid bytes in buff; WriteRead passes the datagram length
        /// while buff is its 65535-byte receive array. Any exception is written to the console and
        /// swallowed, leaving in the lists whatever was parsed before the failure.
        /// </summary>
        public void Parse(byte[] buff, int MaxLength)
        {
            _ogDATA = buff;
            try
            {
                int dataAvailable = buff?.Length ?? 0;
                // Fewer than 12 bytes cannot hold the header, so the counts stay zero and the
                // lists stay empty.
                if (dataAvailable >= 12)
                {
                    TransactionID = BUI16(buff, 0);
                    Flags = BUI16(buff, 2);
                    QuestionCount = BUI16(buff, 4);
                    AnswerCount = BUI16(buff, 6);
                    AuthRRCount = BUI16(buff, 8);
                    AdditionalRRCount = BUI16(buff, 10);

                    // The counts come from the packet itself, so each loop checks idx against
                    // MaxLength before starting another entry.
                    int idx = 12;
                    if (QuestionCount > 0)
                    {
                        for (int i = 0; i < QuestionCount; i++)
                        {
                            if (idx > MaxLength)
                                break;

                            DNSQuestion DNSQ = new DNSQuestion();
                            DNSQ.Parse(buff, ref idx, MaxLength);
                            Questions.Add(DNSQ);
                        }
                    }
                    if (AnswerCount > 0)
                    {
                        for (int i = 0; i < AnswerCount; i++)
                        {
                            if (idx > MaxLength)
                                break;

                            DNSAnswer DNSA = new DNSAnswer();
                            DNSA.Parse(buff, ref idx, MaxLength);
                            Answers.Add(DNSA);
                        }
                    }
                    // Authority and additional records use the same record parser as answers; only
                    // the receiving list differs.
                    if (AuthRRCount > 0)
                    {
                        for (int i = 0; i < AuthRRCount; i++)
                        {
                            if (idx > MaxLength)
                                break;
                            DNSAnswer DNSA = new DNSAnswer();
                            DNSA.Parse(buff, ref idx, MaxLength);
                            AuthAnswers.Add(DNSA);
                        }
                    }
                    if (AdditionalRRCount > 0)
                    {
                        for (int i = 0; i < AdditionalRRCount; i++)
                        {
                            if (idx > MaxLength)
                                break;
                            DNSAnswer DNSA = new DNSAnswer();
                            DNSA.Parse(buff, ref idx, MaxLength);
                            AdditionalAnswers.Add(DNSA);
                        }
                    }
                }
            }
            catch(Exception ee)
            {
                Console.WriteLine(DateTime.Now.ToString() + " ::: ***ERROR*** DNSMessage.Parse() => " + ee);
            }
        }
    }
}
