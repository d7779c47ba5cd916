/*
 * Keeps a chat panel in step with the server. On enable it clears old message objects and, after a
 * short delay, starts a loop that asks for newer messages every five seconds; scrolling to the top
 * asks for older ones. Publishing posts the text, may award chat points, then fetches the newest
 * messages. Replies are parsed into Messages entries, sorted by id, and their objects are
 * reordered to match.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;
using LitJson;

using PelveTro.API;

public class Chat_Manager : MonoBehaviour
{
    /// <summary>
    /// Loaded messages; after each parsed reply this list is re-sorted ascending by messageID.
    /// </summary>
    public List<Messages> messages = new List<Messages>();

    public bool endOfMessages;
    /// <summary>
    /// True while a request for older messages is pending, so a "false" reply can mark the end of
    /// the history.
    /// </summary>
    public bool backwards;

    public GameObject OtherUsersMessage_Prefab;
    public GameObject MyUserMessage_Prefab;
    public GameObject MessageError;
    public GameObject MessageSent;

    public Transform chatParent;

    public User_Info user_info;

    public TMP_InputField messageBox;

    public ScrollRect scrollView;

    /// <summary>
    /// Page size, sent as quantity on the first load and on each request for older messages.
    /// </summary>
    public int updateValues;

    /// <summary>
    /// Id range of the loaded messages; both zero means nothing is loaded yet, which makes
    /// GetMessages ask for the latest page.
    /// </summary>
    private int OldestMessageID;
    private int NewestMessageID;

    public int loadMoreContentAmount = 10;
    public float loadMoreContentWhenLeft = 2f;

    /// <summary>
    /// Shared busy flag: the poll loop, the scroll trigger and publishMessage skip while it is set.
    /// GetMessagesCallback or a failed publish clears it.
    /// </summary>
    private bool processing = false;

    [System.Serializable]
    public class Messages
    {
        public GameObject MessageOBJ;

        public int messageID;
        public int userId;

        public string username;
        public string publishDate;
        public string messageContent;

        public ChatMessage_Content objectContent;

        public bool appMessage;

        /// <summary>
        /// Wraps an already instantiated message object, fills its ChatMessage_Content and renames
        /// the object to the message id.
        /// </summary>
        public Messages(GameObject newMessageInfo, int newMessageID, int newUserId, string newUsername, string newPublishDate, string newMessageContent)
        {
            messageID = newMessageID;
            userId = newUserId;
            username = newUsername;
            publishDate = newPublishDate;
            messageContent = newMessageContent;
            MessageOBJ = newMessageInfo;

            objectContent = MessageOBJ.GetComponent<ChatMessage_Content>();

            objectContent.populateMessage(username, publishDate, messageContent);

            MessageOBJ.name = messageID.ToString();
            
        }
    }

    public UnityEvent messagesUpdated;
    private void Awake()
    {
        user_info = FindObjectOfType<User_Info>();
        GetMessages(false);
    }

    private void OnEnable()
    {
        endOfMessages = false;
        backwards = false;
        processing = false;
        messageBox.text = string.Empty;

        // The ids are reset to zero so the first poll after enabling reloads the latest page from
        // scratch.
        OldestMessageID = 0;
        NewestMessageID = 0;

        clearList();

        Invoke("StartMessages", .75f);
    }
    private void StartMessages()
    {
        StartCoroutine(updateRoutine());
    }

    private void clearList()
    {
        foreach(Messages _message in messages)
        {
            Destroy(_message.MessageOBJ);
        }
        messages.Clear();
    }

    public void publishMessage()
    {
        if(messageBox.text != string.Empty && !processing)
        {
            processing = true;
            WWWForm _fields = new WWWForm();

            _fields.AddField("idUser", user_info.Id);
            _fields.AddField("message", messageBox.text);

            StartCoroutine(Sender.getJsonRoutine(publishMessageCallBack,Enviroment.param_addMessages,_fields,true));
        }
    }

    /// <summary>
    /// Any of these substrings counts as failure: Debug.Break pauses the editor player and
    /// processing is cleared. Otherwise chat points are awarded, and that step refreshes the list.
    /// The input is emptied in both cases.
    /// </summary>
    public void publishMessageCallBack(string jsonCallback)
    {
        if (jsonCallback.Contains("Parameter User ID required.") || jsonCallback.Contains("null") || jsonCallback.Contains("error") || jsonCallback.Contains("false"))
        {
            Debug.Break();
            processing = false;
        }
        else
        {
            AddChatPoints();
        }

        messageBox.text = string.Empty;
    }

    /// <summary>
    /// Points are posted only when the user's ChatMessagePoints is nonzero; either way the chain
    /// ends in GetMessages(true), whose callback clears processing.
    /// </summary>
    public void AddChatPoints()
    {
        if(user_info.ChatMessagePoints != 0)
        {
            WWWForm _fields = new WWWForm();

            _fields.AddField("idUser", user_info.Id);
            _fields.AddField("source", "chat");
            _fields.AddField("points", user_info.ChatMessagePoints);

            StartCoroutine(Sender.getJsonRoutine(AddChatPointsCallBack, Enviroment.param_RankingAdd, _fields,true));
        }else
        {
            GetMessages(true);
        }
    }

    public void AddChatPointsCallBack(string jsonCallback)
    {
        if (jsonCallback.Contains("null") || jsonCallback.Contains("error") || jsonCallback.Contains("false"))
        {
            Debug.Break();
            processing = false;
        }else
        {
            GetMessages(true);
        }
        
    }

    /// <summary>
    /// Builds one of three request shapes. With no ids yet it sends only quantity. For newer
    /// messages it sends endId = NewestMessageID. For older messages it sets backwards and sends
    /// startId = OldestMessageID plus quantity. Example: with ids 40 to 49 loaded and updateValues
    /// 10, an older request sends startId 40 and quantity 10.
    /// </summary>
    public void GetMessages(bool newest)
    {
        WWWForm _fields = new WWWForm();

        if (OldestMessageID == 0 && NewestMessageID == 0)
        {
            _fields.AddField("quantity", updateValues);
        }
        else
        {
            if (newest)
            {
                _fields.AddField("endId", NewestMessageID);
            }
            else
            {
                backwards = true;
                _fields.AddField("quantity", updateValues);
                _fields.AddField("startId", OldestMessageID);
            }
        }

        StartCoroutine(Sender.getJsonRoutine(GetMessagesCallback, Enviroment.param_getMessages, _fields, true));

    }

    /// <summary>
    /// An error reply shows MessageError. A bare "false" means nothing came back; on an older
    /// request it sets endOfMessages, so scrolling stops asking. Any other reply is parsed.
    /// backwards and processing are cleared after every reply.
    /// </summary>
    public void GetMessagesCallback(string jsonCallback)
    {
        if(jsonCallback.Contains("An unexpected error occurred! Please use the Error ID to contact support") || jsonCallback.StartsWith("error"))
        {
            MessageError.SetActive(true);
            
        }else if(jsonCallback.Trim() == "false")
        {
            if (backwards)
            {
                endOfMessages = true;
            }
            if (Sender.DebugMode)
            {
                Debug.Log("sem novas mensagens");
            }
        }else
        {
            populateMessages(jsonCallback);
        }
        
        if (backwards)
        {
            backwards = false;

        }

        processing = false;
    }

    
    /// <summary>
    /// Parses a JSON array of messages; an entry is kept only if it has idUser, id, message,
    /// postTime and name.
    /// </summary>
    public void populateMessages(string json)
    {
        JsonData _MessagesInfo = JsonMapper.ToObject(json);

        foreach(JsonData _data in _MessagesInfo)
        {
            bool sucess = true;
            int _userId = 0;
            int _messageId = 0;

            string _messageBody = string.Empty;
            string _messagePublishDate = string.Empty;
            string _messageUserName = string.Empty;

            GameObject _newMessage = null;
            
            if (playerPrefsJson.JsonDataContainsKey(_data, "idUser"))
            {
                _userId = (int)_data["idUser"];

                // The user's own messages use a separate prefab.
                if (user_info.Id == _userId)
                {
                    _newMessage = Instantiate(MyUserMessage_Prefab, chatParent, false);
                }else
                {
                    _newMessage = Instantiate(OtherUsersMessage_Prefab, chatParent, false);
                }
            }else
            {
                sucess = false;
            }

            if (playerPrefsJson.JsonDataContainsKey(_data, "id"))
            {
                _messageId = (int)_data["id"];

                _newMessage.name = _messageId.ToString();

                // An id already in the list marks the entry as a duplicate, so its new object is
                // destroyed below and repeated fetches don't add it twice.
                foreach(Messages m in messages)
                {
                    if (m.messageID == _messageId)
                    {
                        sucess = false;
                        break;
                    }
                }
            }
            else
            {
                sucess = false;
            }

            if (playerPrefsJson.JsonDataContainsKey(_data, "message"))
            {
                _messageBody = (string)_data["message"];
            }else
            {
                sucess = false;
            }

            if (playerPrefsJson.JsonDataContainsKey(_data, "postTime"))
            {
                _messagePublishDate = (string)_data["postTime"];
            }else
            {
                sucess = false;
            }

            if (playerPrefsJson.JsonDataContainsKey(_data, "name"))
            {
                _messageUserName = (string)_data["name"];
            }else
            {
                sucess = false;
            }

            if(_newMessage == null)
            {
                sucess = false;
            }

            if (sucess)
            {
                messages.Add(new Messages(_newMessage,_messageId,_userId,_messageUserName,_messagePublishDate,_messageBody));
                
            }
            else
            {
                Destroy(_newMessage);
                if (Sender.DebugMode)
                {
                    Debug.Log("Unable to process current Message");
                }
            }
        }

        // After sorting, the first and last entries give the id range for the next requests.
        // Sibling order is then set to match, so lower ids come first in the layout.
        messages = messages.OrderBy(x => x.messageID).ToList();

        if (messages.Count > 0)
        {
            NewestMessageID = messages[messages.Count - 1].messageID;
            OldestMessageID = messages[0].messageID;
        }

        for (int i = 0; i < messages.Count; i++)
        {
            messages[i].MessageOBJ.transform.SetSiblingIndex(i);
        }
    }

    private void Update()
    {
        // A normalized position near 1 means the view is scrolled to the top. Older messages are
        // then requested, but only once more than six are shown and the history hasn't ended.
        if(scrollView.verticalNormalizedPosition > .99f && messages.Count > 6 && !processing && !endOfMessages)
        {
            processing = true;
            GetMessages(false);
        }
    }

    /// <summary>
    /// Every five seconds, asks for newer messages unless a request is pending, and raises
    /// messagesUpdated on each pass whether or not anything was fetched.
    /// </summary>
    public IEnumerator updateRoutine()
    {
        while (true)
        {
            if (!processing)
            {
                processing = true;
                GetMessages(true);
            }

            messagesUpdated.Invoke();

            yield return new WaitForSeconds(5f);
        }
    }
}
