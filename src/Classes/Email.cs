/*
 * Holds the data for one email shown in an inbox list: an id, a unique id, header, message body,
 * sender and CC addresses, received time, and read and attachment flags. The string setters and
 * DateReceived normalise missing input rather than rejecting it, while the remaining properties
 * store values unchanged. No member depends on another, so properties can be set in any order.
 */
using System;
using System.Collections.Generic;

namespace ReminderInbox.Classes
{
    /// <summary>
    /// An email entity class for the Inbox List
    /// </summary>
    class Email
    {
        #region Private Fields
        /// <summary>
        /// Id is stored without checks, so zero or negative values are kept as given.
        /// </summary>
        private int _Id;
        /// <summary>
        /// Until their setters run, these string fields hold null, not the empty string the setters
        /// substitute.
        /// </summary>
        private string _Email_UId;
        private string _Header;
        private string _Message;
        private string _FromAddress;
        private string _CCAddress;
        private DateTime? _DateReceived;
        /// <summary>
        /// A new Email starts unread and without attachments until these flags are set.
        /// </summary>
        private bool _IsRead = false;
        private bool _HasAttachments = false;
        #endregion
        #region Public Properties
        public int Id { 
            get => _Id; 
            set => _Id = value; 
        }

        /// <summary>
        /// Unique ID of the email
        /// </summary>
        public string Email_UId
        {
            get => _Email_UId;
            set
            {
                // A null or empty value is stored as an empty string, so after any assignment the
                // getter never returns null; Header, Message, FromAddress and CCAddress repeat
                // this rule.
                if (!string.IsNullOrEmpty(value))
                {
                    _Email_UId = value;
                }
                else
                {
                    _Email_UId = "";
                }
            }
        }

        public string Header 
        { 
            get => _Header; 
            set 
            { 
                if (!string.IsNullOrEmpty(value)) 
                { 
                    _Header = value; 
                } 
                else 
                { 
                    _Header = ""; 
                } 
            } 
        }

        public string Message
        {
            get => _Message;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _Message = value;
                }
                else
                {
                    _Message = "";
                }
            }
        }

        public string FromAddress
        {
            get => _FromAddress;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _FromAddress = value;
                }
                else
                {
                    _FromAddress = "";
                }
            }
        }

        public string CCAddress
        {
            get => _CCAddress;
            set 
            { 
                if(!string.IsNullOrEmpty(value)) 
                { 
                    _CCAddress = value; 
                } 
                else 
                { 
                    _CCAddress = "";
                }
            }
        }

        public DateTime? DateReceived 
        { 
            get => _DateReceived; 
            set 
            { 
                // Assigning null stores the current local time instead, so DateReceived reads null
                // only while it has never been assigned; setting it to null yields DateTime.Now at
                // that moment.
                if(value != null) 
                { 
                    _DateReceived = value; 
                } 
                else 
                { 
                    _DateReceived = DateTime.Now; 
                } 
            } 
        }

        public bool IsRead
        {
            get => _IsRead;
            set => _IsRead = value;
        }
        public bool HasAttachments
        {
            get => _HasAttachments;
            set => _HasAttachments = value;
        }
        #endregion
    }
}
