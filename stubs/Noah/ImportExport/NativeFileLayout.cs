// Stand-in for the Noah host's PatientManagerServer.ImportExport: the layouts of its own NHA and NHAX files, a plain
// layout of this stand-in (not the host's formats), shared by NHA_Writer/NHA_Import and Nhax_Export/Nhax_Import.
//
// NHA (binary, BinaryWriter, little-endian, strings length-prefixed UTF-8):
//   header at 0: the 8 bytes "SI-NHA01", long offset of the root section (0 until finished); then the sections, each
//   starting with its int tag:
//   patient  'PATS': int field count, (name, value) strings, int UserID, int session count, per session: long create date
//            (DateTime.ToBinary), int action count, per action: int ModuleID, DataTypeCode, DataFmtStd, string
//            Description, int UserID, string UserInitials, long create date, int blob length (-1: none), blob bytes;
//   users    'USRS': int count, per user: int UserID, string UserName, string Initials;
//   clients  'CLIS': int count, per patient: strings PatientNo, FirstName, LastName, BirthDay, int offset of its section;
//   root     'ROOT': int users offset, long clients offset.
// NHAX (GZip-compressed XML, UTF-8): <NhaxPackage> with one <Patient UserID=".."> per patient (one child
//   element per field, then <Session CreateDate=".."> with <Action ModuleID DataTypeCode DataFmtStd Description UserID
//   UserInitials CreateDate> holding the blob as base64 in <PublicBlob>), then <Users> with <User UserID UserName Initials>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;
using UserManager;

namespace PatientManagerServer.ImportExport
{
    /// <summary>
    /// One patient of an NHA or NHAX file: its fields and its sessions with their actions.
    /// </summary>
    internal sealed class PatientSection
    {
        #region Properties

        public Noah4PatientDirectory Patient { get; set; }

        public List<SessionSection> Sessions { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The stored patient with its sessions and actions; ArgumentException when there is no such patient.
        /// </summary>
        public static PatientSection FromDatabase(NoahDatabase database, int patientId)
        {
            Noah4Patient stored = database.GetPatient(patientId);
            if (stored == null)
                throw new ArgumentException("There is no patient with ID " + patientId, "patientId");

            var patient = new Noah4PatientDirectory();
            patient.CopyFrom(stored);
            return new PatientSection()
            {
                Patient = patient,
                Sessions = database.GetSessions(patientId)
                    .Select(s => new SessionSection() { CreateDate = s.CreateDate, Actions = database.GetActions(s.ID).ToList() })
                    .ToList()
            };
        }

        #endregion
    }

    internal sealed class SessionSection
    {
        #region Properties

        public DateTime CreateDate { get; set; }

        public List<Noah4Action> Actions { get; set; }

        #endregion
    }

    internal static class NhaLayout
    {
        #region Fields

        public const long RootOffsetPosition = 8;

        private const int PatientTag = 0x53544150;
        private const int UsersTag = 0x53525355;
        private const int ClientsTag = 0x53494C43;
        private const int RootTag = 0x544F4F52;

        private static readonly byte[] _magic = Encoding.ASCII.GetBytes("SI-NHA01");

        #endregion

        #region Writing

        public static void WriteHeader(BinaryWriter writer)
        {
            writer.Write(_magic);
            writer.Write(0L);
        }

        public static void WritePatient(BinaryWriter writer, PatientSection section)
        {
            writer.Write(PatientTag);
            writer.Write(PatientFields.Names.Length);
            foreach (string name in PatientFields.Names)
            {
                writer.Write(name);
                writer.Write(PatientFields.GetText(section.Patient, name));
            }
            writer.Write(section.Patient.UserID);
            writer.Write(section.Sessions.Count);
            foreach (SessionSection session in section.Sessions)
            {
                writer.Write(session.CreateDate.ToBinary());
                writer.Write(session.Actions.Count);
                foreach (Noah4Action action in session.Actions)
                {
                    writer.Write(action.ModuleID);
                    writer.Write(action.DataTypeCode);
                    writer.Write(action.DataFmtStd);
                    writer.Write(action.Description ?? string.Empty);
                    writer.Write(action.UserID);
                    writer.Write(action.UserInitials ?? string.Empty);
                    writer.Write(action.CreateDate.ToBinary());
                    writer.Write(action.PublicBlob == null ? -1 : action.PublicBlob.Length);
                    if (action.PublicBlob != null)
                        writer.Write(action.PublicBlob);
                }
            }
        }

        public static void WriteUsers(BinaryWriter writer, IList<User> users)
        {
            writer.Write(UsersTag);
            writer.Write(users.Count);
            foreach (User user in users)
            {
                writer.Write(user.UserID);
                writer.Write(user.UserName);
                writer.Write(user.Initials);
            }
        }

        public static void WriteClients(BinaryWriter writer, IList<PatientSectionClientInfo> clients)
        {
            writer.Write(ClientsTag);
            writer.Write(clients.Count);
            foreach (PatientSectionClientInfo client in clients)
            {
                writer.Write(client.PatientNo);
                writer.Write(client.FirstName);
                writer.Write(client.LastName);
                writer.Write(client.BirthDay);
                writer.Write(client.FileOffset);
            }
        }

        public static void WriteRoot(BinaryWriter writer, RootSection root)
        {
            writer.Write(RootTag);
            writer.Write(root.UserOffset);
            writer.Write(root.ClientInfoOffset);
        }

        #endregion

        #region Reading

        /// <summary>
        /// Checks the header and reads the root section it points at; InvalidDataException when the file is not of this layout.
        /// </summary>
        public static RootSection ReadHeaderAndRoot(BinaryReader reader)
        {
            if (!reader.ReadBytes(_magic.Length).SequenceEqual(_magic))
                throw new InvalidDataException("it does not start with the NHA header");

            Seek(reader, reader.ReadInt64(), RootTag, "root");
            return new RootSection() { UserOffset = reader.ReadInt32(), ClientInfoOffset = reader.ReadInt64() };
        }

        public static PatientSection ReadPatient(BinaryReader reader, long offset)
        {
            Seek(reader, offset, PatientTag, "patient");
            var patient = new Noah4PatientDirectory();
            for (int i = reader.ReadInt32(); i > 0; i--)
                PatientFields.SetText(patient, reader.ReadString(), reader.ReadString());
            patient.UserID = reader.ReadInt32();

            var section = new PatientSection() { Patient = patient, Sessions = new List<SessionSection>() };
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                var session = new SessionSection() { CreateDate = DateTime.FromBinary(reader.ReadInt64()), Actions = new List<Noah4Action>() };
                for (int j = reader.ReadInt32(); j > 0; j--)
                {
                    var action = new Noah4Action()
                    {
                        ModuleID = reader.ReadInt32(),
                        DataTypeCode = reader.ReadInt32(),
                        DataFmtStd = reader.ReadInt32(),
                        Description = reader.ReadString(),
                        UserID = reader.ReadInt32(),
                        UserInitials = reader.ReadString(),
                        CreateDate = DateTime.FromBinary(reader.ReadInt64())
                    };
                    int length = reader.ReadInt32();
                    if (length >= 0)
                        action.PublicBlob = reader.ReadBytes(length);
                    session.Actions.Add(action);
                }
                section.Sessions.Add(session);
            }
            return section;
        }

        public static List<User> ReadUsers(BinaryReader reader, long offset)
        {
            var users = new List<User>();
            Seek(reader, offset, UsersTag, "users");
            for (int i = reader.ReadInt32(); i > 0; i--)
                users.Add(new User() { UserID = reader.ReadInt32(), UserName = reader.ReadString(), Initials = reader.ReadString() });
            return users;
        }

        public static List<PatientSectionClientInfo> ReadClients(BinaryReader reader, long offset)
        {
            var clients = new List<PatientSectionClientInfo>();
            Seek(reader, offset, ClientsTag, "client info");
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                clients.Add(new PatientSectionClientInfo()
                {
                    PatientNo = reader.ReadString(),
                    FirstName = reader.ReadString(),
                    LastName = reader.ReadString(),
                    BirthDay = reader.ReadString(),
                    FileOffset = reader.ReadInt32()
                });
            }
            return clients;
        }

        #endregion

        #region Private Methods

        private static void Seek(BinaryReader reader, long offset, int tag, string section)
        {
            reader.BaseStream.Position = offset;
            if (reader.ReadInt32() != tag)
                throw new InvalidDataException(string.Format("there is no {0} section at offset {1}", section, offset));
        }

        #endregion
    }

    internal static class NhaxLayout
    {
        #region Fields

        public const string RootElement = "NhaxPackage";

        #endregion

        #region Writing

        public static void WritePatient(XmlWriter writer, PatientSection section)
        {
            writer.WriteStartElement("Patient");
            writer.WriteAttributeString("UserID", XmlConvert.ToString(section.Patient.UserID));
            PatientFields.WriteXml(writer, section.Patient);
            foreach (SessionSection session in section.Sessions)
            {
                writer.WriteStartElement("Session");
                writer.WriteAttributeString("CreateDate", ToText(session.CreateDate));
                foreach (Noah4Action action in session.Actions)
                {
                    writer.WriteStartElement("Action");
                    writer.WriteAttributeString("ModuleID", XmlConvert.ToString(action.ModuleID));
                    writer.WriteAttributeString("DataTypeCode", XmlConvert.ToString(action.DataTypeCode));
                    writer.WriteAttributeString("DataFmtStd", XmlConvert.ToString(action.DataFmtStd));
                    writer.WriteAttributeString("Description", action.Description);
                    writer.WriteAttributeString("UserID", XmlConvert.ToString(action.UserID));
                    writer.WriteAttributeString("UserInitials", action.UserInitials);
                    writer.WriteAttributeString("CreateDate", ToText(action.CreateDate));
                    if (action.PublicBlob != null)
                        writer.WriteElementString("PublicBlob", Convert.ToBase64String(action.PublicBlob));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public static void WriteUsers(XmlWriter writer, IEnumerable<User> users)
        {
            writer.WriteStartElement("Users");
            foreach (User user in users)
            {
                writer.WriteStartElement("User");
                writer.WriteAttributeString("UserID", XmlConvert.ToString(user.UserID));
                writer.WriteAttributeString("UserName", user.UserName);
                writer.WriteAttributeString("Initials", user.Initials);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion

        #region Reading

        /// <summary>
        /// The package's patients and users.
        /// </summary>
        public static void Read(XDocument document, out List<PatientSection> patients, out List<User> users)
        {
            XElement root = document.Root;
            patients = root.Elements("Patient").Select(ReadPatient).ToList();
            users = root.Elements("Users").Elements("User")
                .Select(u => new User() { UserID = (int)u.Attribute("UserID"), UserName = (string)u.Attribute("UserName"), Initials = (string)u.Attribute("Initials") })
                .ToList();
        }

        #endregion

        #region Private Methods

        private static PatientSection ReadPatient(XElement element)
        {
            var patient = new Noah4PatientDirectory();
            PatientFields.ReadXml(element, patient);
            patient.UserID = (int)element.Attribute("UserID");
            return new PatientSection()
            {
                Patient = patient,
                Sessions = element.Elements("Session").Select(s => new SessionSection()
                {
                    CreateDate = (DateTime)s.Attribute("CreateDate"),
                    Actions = s.Elements("Action").Select(a => new Noah4Action()
                    {
                        ModuleID = (int)a.Attribute("ModuleID"),
                        DataTypeCode = (int)a.Attribute("DataTypeCode"),
                        DataFmtStd = (int)a.Attribute("DataFmtStd"),
                        Description = (string)a.Attribute("Description"),
                        UserID = (int)a.Attribute("UserID"),
                        UserInitials = (string)a.Attribute("UserInitials"),
                        CreateDate = (DateTime)a.Attribute("CreateDate"),
                        PublicBlob = a.Element("PublicBlob") == null ? null : Convert.FromBase64String(a.Element("PublicBlob").Value)
                    }).ToList()
                }).ToList()
            };
        }

        private static string ToText(DateTime date)
        {
            return XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind);
        }

        #endregion
    }
}
