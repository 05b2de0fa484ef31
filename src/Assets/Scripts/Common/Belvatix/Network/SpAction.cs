/*
 * Represents one protocol message as an action name plus an SpDataModel payload, and converts it
 * to and from the XML form <Message sAction="name"><Data>…</Data></Message>. ToString produces
 * that text for sending, and CreateAction rebuilds an action from a received stream, leaving the
 * parsing of the payload to SpDataModel. Subclasses can override WaitForReply, expectedReply and
 * IsExpectedReply, which here default to true, empty and false.
 */
using UnityEngine;
using System.Text;
using System.Xml;
using System.IO;

namespace Belvatix.Network
{
    public class SpAction
    {
        private string _actionName;
        private SpDataModel _dataModel;
        private bool _isNeedAnimateWaitResponce;

        /// <summary>
        /// Leaves name and data null; CreateAction fills both right after calling it.
        /// </summary>
        public SpAction()
        {
        }

        /// <summary>
        /// Subclasses pass their action name here, and each instance starts with its own empty data
        /// model.
        /// </summary>
        protected SpAction(string actionName, bool needAnimateWaitResponce = true)
        {
            _isNeedAnimateWaitResponce = needAnimateWaitResponce;
            _actionName = actionName;
            _dataModel = new SpDataModel();
        }

        public virtual string expectedReply
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual bool WaitForReply
        {
            get
            {
                return true;
            }
        }

        public string name
        {
            get
            {
                return _actionName;
            }
        }

        public SpDataModel data
        {
            get
            {
                return _dataModel;
            }
        }

        public virtual bool IsExpectedReply(SpAction reply)
        {
            return false;
        }

        public bool isNeedAnimateWaitResponse
        {
            get
            {
                return _isNeedAnimateWaitResponce;
            }
        }

        /// <summary>
        /// Takes over the other action's name and data field but not its wait-animation flag, and
        /// returns this so calls can be chained.
        /// </summary>
        public SpAction Assign(SpAction action)
        {
            _actionName = action.name;
            _dataModel = action.data;
            return this;
        }

        public void Clear()
        {
            _actionName = null;
            _dataModel = null;
        }

        public override string ToString()
        {
            // The XML declaration is left out, so the output is only the Message element.
            XmlWriterSettings wSettings = new XmlWriterSettings();
            wSettings.OmitXmlDeclaration = true;

            StringBuilder sb = new StringBuilder(128);
            XmlWriter sw = XmlWriter.Create(sb, wSettings);

            sw.WriteStartElement("Message");
            sw.WriteAttributeString("sAction", _actionName);

            sw.WriteStartElement("Data");
            _dataModel.Serialize(sw);

            sw.WriteEndElement();

            sw.WriteEndElement();
            sw.Flush();

            return sb.ToString();
        }

        /// <summary>
        /// Returns null when the first Message element has no sAction attribute; otherwise the data
        /// model is built from the reader positioned at the following Data element.
        /// </summary>
        public static SpAction CreateAction(Stream packageStream)
        {
            SpAction action = new SpAction();

            XmlReader xmlProtocol = XmlReader.Create(packageStream);

            xmlProtocol.ReadToFollowing("Message");

            if (!xmlProtocol.MoveToAttribute("sAction"))
                return null;
            action._actionName = xmlProtocol.Value;

            xmlProtocol.ReadToFollowing("Data");
            action._dataModel = SpDataModel.CreateDataModel(xmlProtocol);
            return action;
        }
    }
}
