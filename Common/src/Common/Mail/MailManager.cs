/*
 * Keeps the configured mail senders as mailSender elements under the root of one XML document,
 * each identified by its from attribute. Lookups build an XPath query on that attribute, and reads
 * parse the element into a MailSender through MailSender.GetSender. A MailSender returned here is
 * therefore detached, and its changes reach the document only when _WriteSender copies its
 * attributes back. Each sender stores a reference count: SenderSelected raises it,
 * SenderUnselected lowers it, and RemoveSender refuses to remove a sender while the count is above
 * zero.
 */
using System;
using System.Xml;

using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Services;

namespace Caltavex.Common.Mail
{
	[Service("MailManager")]
	public class MailManager
	{
		public abstract class XmlAttributes
		{
			public const string TAG_MAIL_SENDERS  = "mailSenders";
			public const string TAG_MAIL_SENDER   = "mailSender";
			public const string ATTR_FROM         = "from";
		}

		private const string _ADDRESS_NOT_FOUND_ERROR      = "The input mail address {0} could not be found";
		private const string _MAIL_SENDER_IN_USE_ERROR     = "The mail sender with address {0} is in use by {1} configurations";

		/// <summary>
		/// The live document holding all senders; ToXml returns this same instance, so a caller's
		/// edits to it change the manager's state.
		/// </summary>
		private XmlDocument _sendersXml;

		public MailManager(XmlDocument sendersXml)
		{
			if (sendersXml == null)
			{
				throw new ArgumentNullException("sendersXml");
			}

			_sendersXml = sendersXml;
			_sendersXml.PreserveWhitespace = false;
		}

		public MailManager(string sendersXmlFragment) : this(XmlUtils.LoadXml(sendersXmlFragment, false))
		{
		}

		public string[] Addresses
		{
			get
			{
				// Only direct mailSender children of the root are returned, in document order.
				XmlNodeList mailSenderNodes = _sendersXml.DocumentElement.SelectNodes(XmlAttributes.TAG_MAIL_SENDER);
				string[] addresses = new string[mailSenderNodes.Count];
				int i = 0;
				foreach (XmlElement mailSenderElem in mailSenderNodes)
				{
					addresses[i++] = XmlUtils.GetAttributeValue(mailSenderElem, XmlAttributes.ATTR_FROM, true);
				}
				return addresses;
			}
		}

		public MailSender[] MailSenders
		{
			get
			{
				XmlNodeList mailSenderNodes = _sendersXml.DocumentElement.SelectNodes(XmlAttributes.TAG_MAIL_SENDER);
				MailSender[] senders = new MailSender[mailSenderNodes.Count];
				int i = 0;
				foreach (XmlElement mailSenderElem in mailSenderNodes)
				{
					senders[i++] = MailSender.GetSender(mailSenderElem.OuterXml);
				}
				return senders;
			}
		}

		public void AddSender(MailSender sender)
		{
			if (IsSenderExist(sender.From))
			{
				// Senders with a duplicate address are refused; SetSender is the path for
				// replacing an existing sender.
				throw new SOperationAbortedException(Errors.ERR_NE_SERVER_ENTRY_ALREADY_EXISTS, "Mail sender with address '{0}' already exists", sender.From);
			}

			// New senders always start unreferenced, whatever count the caller's object carried,
			// and the caller's object is changed too.
			sender.RefCount = 0;
			XmlElement senderElem = _sendersXml.CreateElement(XmlAttributes.TAG_MAIL_SENDER);
			_WriteSender(senderElem, sender);
			_sendersXml.DocumentElement.AppendChild(senderElem);
		}

		public bool IsSenderExist(string from)
		{
			return (_GetSenderElement(from, false) != null);
		}

		public void RemoveSender(string from)
		{
			XmlElement senderElem = _GetSenderElement(from, false);
			if (senderElem == null)
			{
				throw new SOperationAbortedException(Errors.ERR_AS_INVALID_MAIL_SENDER, _ADDRESS_NOT_FOUND_ERROR, from);
			}

			// The count is read from the stored element, not from any MailSender the caller holds.
			int refCount = MailSender.GetSender(senderElem.OuterXml).RefCount;
			if (refCount > 0)
			{
				throw new SOperationAbortedException(Errors.ERR_AS_MAIL_SENDER_IN_USE, _MAIL_SENDER_IN_USE_ERROR, from, refCount);
			}
			_sendersXml.DocumentElement.RemoveChild(senderElem);
		}

		/// <summary>
		/// Adds the sender when no sender has this address, otherwise replaces the existing one
		/// while keeping its reference count.
		/// </summary>
		public void SetSender(MailSender sender)
		{
			MailSender existing = GetSender(sender.From);
			// AddSender also sets RefCount to 0, so the carried-over count is written back after
			// the new element is added.
			sender.RefCount = 0;
			if (existing != null)
			{
				sender.RefCount = existing.RefCount;
				// Removing first is needed because AddSender throws when the address already
				// exists.
				_RemoveSender(existing.From);
			}

			AddSender(sender);
			if (existing != null)
			{
				sender.RefCount = existing.RefCount;
				// Writes the restored count onto the element that AddSender just appended.
				_WriteSender(sender);
			}
		}

		public MailSender GetSender(string from)
		{
			XmlElement senderElem = _GetSenderElement(from, false);
			if (senderElem == null)
			{
				return null;
			}
			return MailSender.GetSender(senderElem.OuterXml);

		}

		public void SenderSelected(string from)
		{
			MailSender sender = GetSender(from);
			if (sender == null)
			{
				throw new SOperationAbortedException(Errors.ERR_AS_INVALID_MAIL_SENDER, _ADDRESS_NOT_FOUND_ERROR, from);
			}

			// Changes the count on an object parsed from the XML; the stored element is then
			// written back here.
			sender.RefCount++;
			_WriteSender(sender);
		}

		public void SenderUnselected(string from)
		{
			MailSender sender = GetSender(from);
			if (sender == null)
			{
				throw new SOperationAbortedException(Errors.ERR_AS_INVALID_MAIL_SENDER, _ADDRESS_NOT_FOUND_ERROR, from);
			}

			sender.RefCount--;
			// The count never goes below 0, so an extra unselect on an unused sender leaves it at
			// 0.
			if (sender.RefCount < 0)
			{
				sender.RefCount = 0;
			}
			_WriteSender(sender);
		}

		public int GetSenderRefCount(string from)
		{
			MailSender sender = GetSender(from);
			if (sender == null)
			{
				throw new SOperationAbortedException(Errors.ERR_AS_INVALID_MAIL_SENDER, _ADDRESS_NOT_FOUND_ERROR, from);
			}
			return sender.RefCount;
		}

		public XmlDocument ToXml()
		{
			return _sendersXml;
		}

		public override string ToString()
		{
			return XmlUtils.ToString(ToXml().DocumentElement, true);
		}

		private void _WriteSender(MailSender sender)
		{
			// Finds the element by sender.From, so the address itself stays the same through this
			// path.
			_WriteSender(_GetSenderElement(sender.From, false), sender);
		}

		/// <summary>
		/// Copies the attributes of the root element of sender.ToXml() onto the stored element,
		/// overwriting those with equal names; attributes found only on the stored element are left
		/// in place.
		/// </summary>
		private static void _WriteSender(XmlElement senderElem, MailSender sender)
		{
			XmlNode senderNode = sender.ToXml().FirstChild;
			foreach (XmlAttribute attr in senderNode.Attributes)
			{
				XmlUtils.SetAttributeValue(senderElem, attr.Name, attr.Value, false);
			}
		}

		private void _RemoveSender(string from)
		{
			XmlElement senderElem = _GetSenderElement(from, false);
			if (senderElem == null)
			{
				return;
			}
			_sendersXml.DocumentElement.RemoveChild(senderElem);
		}

		private XmlElement _GetSenderElement(string from, bool validate)
		{
			return (XmlElement)(XmlUtils.GetNode(_sendersXml.DocumentElement,
				String.Format("{0}[@{1}={2}]", XmlAttributes.TAG_MAIL_SENDER, XmlAttributes.ATTR_FROM, _ToXPathLiteral(from)), validate));
		}

		/// <summary>
		/// Builds an XPath string literal for any text. Text without single quotes is wrapped in
		/// single quotes, and text with only single quotes in double quotes. Text with both is
		/// split into concat parts, e.g. a'b"c becomes concat('a',"'",'b"c'). A null value becomes
		/// '', which matches only an empty from attribute.
		/// </summary>
		private static string _ToXPathLiteral(string value)
		{
			if (value == null)
			{
				return "''";
			}
			if (value.IndexOf('\'') < 0)
			{
				return "'" + value + "'";
			}
			if (value.IndexOf('"') < 0)
			{
				return "\"" + value + "\"";
			}
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
	}
}
