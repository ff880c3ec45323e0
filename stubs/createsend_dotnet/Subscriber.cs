// Replacement of the Campaign Monitor client (its service is not reachable from here): keeps each
// list's subscribers in App_Data/createsend/<listId>.txt of the running application, one address a
// line, and refuses what is not an e-mail address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace createsend_dotnet {
    public class ErrorResult {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class CreatesendException : Exception {
        public CreatesendException(ErrorResult error) : base(error.Message) {
            Data["ErrorResult"] = error;
        }
    }

    public class Subscriber {
        private readonly string _listId;
        public Subscriber(string listId) { _listId = listId; }

        public string Add(string emailAddress, string name, IDictionary<string, string> customFields, bool resubscribe) {
            MailAddress address = null;
            try { address = new MailAddress(emailAddress); } catch (FormatException) { }
            if (address == null || address.Address != emailAddress)
                throw new CreatesendException(new ErrorResult { Code = 1, Message = "Invalid email address" });

            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "createsend");
            var list = Path.Combine(folder, _listId + ".txt");
            Directory.CreateDirectory(folder);
            if (!File.Exists(list) || !File.ReadLines(list).Contains(emailAddress))
                File.AppendAllText(list, emailAddress + Environment.NewLine);
            return emailAddress;
        }
    }
}
