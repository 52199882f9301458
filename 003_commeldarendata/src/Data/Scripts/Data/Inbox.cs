/*
 * Keeps the inbox as a JSON array of MessageData in the file at FilePath, with no copy held in
 * memory. Every query and change starts with Load, which reads and deserializes the whole file.
 * Every change ends by passing the edited list to Persist, which overwrites the file. FilePath
 * must be set before any call. Load yields an empty list when the file is missing or cannot be
 * read, and messages are matched by Id through FindById.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
namespace Meldaren.Data
{
    public class Inbox
    {
        public string FilePath;
        
        public Inbox()
        {
            // Empty until a caller assigns a path; File.Exists returns false for an empty path, so
            // Load gives an empty list until then.
            FilePath = "";
        }
        public List<MessageData> Load()
        {
            if (File.Exists(FilePath))
            {
                try
                {
                    var messages = JsonConvert.DeserializeObject<List<MessageData>>(File.ReadAllText(FilePath),
                        new JsonSerializerSettings { Error = (sender, args) =>
                        {
                            // Each deserialization error is logged and marked handled, so the bad
                            // part is skipped while the rest of the array still loads.
                            Debug.Log(args.ErrorContext.Error.Message);
                            args.ErrorContext.Handled = true;
                        }   
                        });
                    // The JSON literal null deserializes to null; that case falls through to the
                    // empty list below.
                    if (messages != null)
                    {
                        return messages;
                    }
                }
                catch (Exception e)
                {
                    // A read or parse failure that escapes the handler above is logged and treated
                    // as an empty inbox.
                    Debug.LogError(e.Message);
                    
                    return new List<MessageData>();
                }
            }

            return new List<MessageData>();
        }
        
        public bool HasUnreadMessage()
        {
            // Reads the file on every call; the result is true when at least one stored message
            // has Read set to false.
            return Load().Any(m => m.Read == false);
        }
        
        public bool HasMessages()
        {
            return Load().Count > 0;
        }
        
        public void AddMessage(MessageData messageData)
        {
            var messages = Load();
            // Inserting at index 0 keeps the newest message first in stored order.
            messages.Insert(0, messageData);

            Persist(messages);
        }
        
        private void Persist(List<MessageData> messages)
        {
            try
            {
                // Passing false overwrites rather than appends, so after a successful write the
                // file holds exactly the list passed in.
                using (StreamWriter outputStream = new StreamWriter(FilePath, false))
                {
                    outputStream.WriteLine(JsonConvert.SerializeObject(messages));
                    outputStream.Flush();
                    outputStream.Close();
                }
            }
            catch (Exception e)
            {
                // Write failures are only logged; the caller gets no signal that the file was not
                // updated.
                Debug.LogError("[Inbox] Can't save file to local storage: " + e.Message);
            }
        }
        
        public void Delete(string id)
        {
            var messages = Load();
            var message = FindById(messages, id);

            // An unknown id leaves the file untouched.
            if (message != null)
            {
                messages.Remove(message);
                Persist(messages);
            }
        }
        
        public void SetRead(string id, bool status)
        {
            var messages = Load();
            var message = FindById(messages, id);

            if (message != null)
            {
                message.Read = status;
                Persist(messages);
            }
        }
        
        public void MarkAllRead()
        {
            var messages = Load();
            
            // Persists even when the list is empty or every message was already read.
            foreach (var message in messages)
            {
                message.Read = true;
            }
            
            Persist(messages);
        }
        
        public void ToggleRead(string id)
        {
            var messages = Load();
            var message = FindById(messages, id);

            if (message != null)
            {
                message.Read = !message.Read;
                Persist(messages);
            }
        }
        
        public MessageData FindById(List<MessageData> messages, string id)
        {
            // When ids repeat, only the first match in stored order is returned, so Delete,
            // SetRead and ToggleRead change only that entry.
            return messages.FirstOrDefault(m => m.Id == id);
        }
        
        public void DeleteAll()
        {
            // Writes an empty JSON array instead of removing the file, so later Loads find the
            // file and return no messages.
            Persist(new List<MessageData>());
        }
    }
}
