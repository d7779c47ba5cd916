/*
 * Holds the signed-in user's profile and app settings and keeps them in PlayerPrefs between runs.
 * Start picks the opening screen from the stored logged flag and Status key: it either restores
 * the profile and goes Home or wipes storage and goes to Login. In every case it then fetches the
 * app point values with getAppInfo. saveUserInfo copies a login reply into the fields and
 * PlayerPrefs, and loadUserInfo reads them back. Both start loadProfilePic_Routine, which
 * downloads the photo and refreshes the side slider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using TMPro;
using PelveTro.API;
using UnityEngine.UI;

public class User_Info : MonoBehaviour
{
    public int Id;
    public string Title;
    public string Name;
    public string Surname;
    public string Email;
    public string Cpf;
    public bool HasPwd;
    public string imageLink;
    public string flight1;
    public string flight2;
    public string userType;
    public Sprite imageSprite;
    public Texture2D imageTexture2d;

    public bool logged;

    /// <summary>
    /// Points for each action, overwritten by getAppInfoCallback when its reply arrives.
    /// </summary>
    public int TimelinePostPoints;
    public int ProfilePhotoUploadPoints;
    public int ChatMessagePoints;

    [Header("NonUser-Info")]
    public bool resetData = false;

    public GameObject slider;
    public TextMeshProUGUI Slider_Name;
    public TextMeshProUGUI Slider_LastName;
    public Image Slider_Photo;
    public Sprite noPhoto;

    public void Start()
    {
        if(resetData)
        {
            PlayerPrefs.DeleteAll();
        }

        // A stored logged value of 1 without a Status key wipes storage and goes to Login. Status
        // is written afterwards, so a later login can be restored on the next start.
        if (PlayerPrefs.HasKey("logged") && PlayerPrefs.GetInt("logged") == 1)
        {
            if (PlayerPrefs.HasKey("Status"))
            {
                login();
                loadUserInfo();
                StartCoroutine(Interaction_Manager.changePanelWithAnim("Home"));
            }
            else
            {
                PlayerPrefs.DeleteAll();
                ClearFields();
                StartCoroutine(Interaction_Manager.changePanelWithAnim("Login"));
                PlayerPrefs.SetString("Status", "cicloverao");
            }
        }
        else
        {
            StartCoroutine(Interaction_Manager.changePanelWithAnim("Login"));
        }
        // Runs in every branch, so the point values load whether or not a user was restored.
        getAppInfo();
    }


    public void getAppInfo()
    {
        WWWForm form = new WWWForm();
        
        StartCoroutine(Sender.getJsonRoutine(getAppInfoCallback, Enviroment.param_getAppInfo, form, false));
    }


    public void getAppInfoCallback(string jsonCallback)
    {
        // Only a JSON object reply is parsed; anything else is just logged.
        if(!jsonCallback.TrimStart().StartsWith("{"))
        {
            Debug.Log("error");
        }
        else
        {
            JsonData jsonData = JsonMapper.ToObject(jsonCallback);

            if (playerPrefsJson.JsonDataContainsKey(jsonData, "appInfo"))
            {
                // Each entry pairs a campo name with a valor string. Unknown names are ignored,
                // and valor must parse as an integer or int.Parse throws.
                foreach(JsonData info in jsonData["appInfo"])
                {
                    Debug.Log((string)info["campo"]);
                    if((string)info["campo"] == "timeline")
                    {
                        TimelinePostPoints = int.Parse((string)info["valor"]);
                    }
                    else if((string)info["campo"] == "chat")
                    {
                        ChatMessagePoints = int.Parse((string)info["valor"]);
                    }
                    else if((string)info["campo"] == "profile")
                    {
                        ProfilePhotoUploadPoints = int.Parse((string)info["valor"]);
                    }
                }
            }
        }
    }

    public void populateSlider()
    {
        Slider_Name.text = Name;
        // Chooses by the link. loadProfilePic_Routine calls this method again after its download,
        // so the sprite is current from then on.
        if(imageLink != string.Empty)
        {
            Slider_Photo.sprite = imageSprite;
        }
        else
        {
            Slider_Photo.sprite = noPhoto;
        }
    }

    public void loadUserInfo()
    {
        Id = PlayerPrefs.GetInt("id");
        Title = PlayerPrefs.GetString("title");
        Name = PlayerPrefs.GetString("name");
        Surname = PlayerPrefs.GetString("surname");
        Email = PlayerPrefs.GetString("email");
        Cpf = PlayerPrefs.GetString("cpf");
        // Booleans are stored as ints, and any non-zero value reads as true.
        HasPwd = !(PlayerPrefs.GetInt("hasPwd") == 0);
        logged = !(PlayerPrefs.GetInt("logged") == 0);
        flight1 = PlayerPrefs.GetString("flight1");
        flight2 = PlayerPrefs.GetString("flight2");
        imageLink = PlayerPrefs.GetString("imageLink");
        userType = PlayerPrefs.GetString("userType");

        StartCoroutine(loadProfilePic_Routine());
    }

    /// <summary>
    /// Resets the profile fields only; userType, the image texture and the sprite keep their
    /// values.
    /// </summary>
    public void ClearFields()
    {
        Id = 0;
        Title = string.Empty;
        Name = string.Empty;
        Surname = string.Empty;
        Email = string.Empty;
        Cpf = string.Empty;
        HasPwd = false;
        logged = false;
        imageLink = string.Empty;
        flight1 = string.Empty;
        flight2 = string.Empty;
    }

    public void login()
    {
        slider.SetActive(true);
        PlayerPrefs.SetInt("logged", 1);
        // Reads the flag back from PlayerPrefs, so logged matches what is stored.
        logged = !(PlayerPrefs.GetInt("logged") == 0);
    }

    /// <summary>
    /// Returns false at the first missing required key, and anything written before that point
    /// stays changed. flight1, flight2 and userInfo are optional.
    /// </summary>
    public bool saveUserInfo(string json)
    {
        JsonData jsonData = JsonMapper.ToObject(json);
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "id"))
        {
            Id = (int)jsonData["id"];
            PlayerPrefs.SetInt("id", Id);
        }
        else
        {
            return false;
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "title"))
        {
            Title = (string)jsonData["title"];
            PlayerPrefs.SetString("title", Title);
        }
        else
        {
            return false;
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "name"))
        {
            Name = (string)jsonData["name"];
            PlayerPrefs.SetString("name", Name);
        }
        else
        {
            return false;
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "surname"))
        {
            Surname = (string)jsonData["surname"];
            PlayerPrefs.SetString("surname", Surname);
        }
        else
        {
            return false;
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "email"))
        {
            Email = (string)jsonData["email"];
            PlayerPrefs.SetString("email", Email);
        }
        else
        {
            return false;
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "cpf"))
        {
            Cpf = (string)jsonData["cpf"];
            PlayerPrefs.SetString("cpf", Cpf);
        }
        else
        {
            return false;
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "flight1"))
        {
            flight1 = (string)jsonData["flight1"];
            PlayerPrefs.SetString("flight1", flight1);
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "flight2"))
        {
            flight2 = (string)jsonData["flight2"];
            PlayerPrefs.SetString("flight2", flight2);
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "cpf"))
        {
            Cpf = (string)jsonData["cpf"];
            PlayerPrefs.SetString("cpf", Cpf);
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "hasPwd"))
        {
            // Needs a JSON boolean; it is stored as 1 or 0.
            HasPwd = (bool)jsonData["hasPwd"];
            PlayerPrefs.SetInt("hasPwd", HasPwd ? 1 : 0);
        }
        else
        {
            return false;
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "photo"))
        {
            imageLink = (string)jsonData["photo"];
            PlayerPrefs.SetString("imageLink", imageLink);
            // The download runs while parsing continues, and the slider refreshes when it
            // finishes.
            StartCoroutine(loadProfilePic_Routine());
        }
        else
        {
            return false;
        }

        if (playerPrefsJson.JsonDataContainsKey(jsonData, "userInfo"))
        {
            foreach (JsonData userInfo in jsonData["userInfo"])
            {
                if (playerPrefsJson.JsonDataContainsKey(userInfo, "campo"))
                {
                    // Only the entry whose campo is Agenda is used; its valor becomes userType.
                    if ((string)userInfo["campo"] == "Agenda")
                    {
                        userType = (string)userInfo["valor"];
                        PlayerPrefs.SetString("userType", userType);
                    }
                }
            }
        }

        // Creates the logged key as 0 only if it is absent, so an existing login state is left as
        // it is; login sets it to 1.
        if(!PlayerPrefs.HasKey("logged"))
        {
            PlayerPrefs.SetInt("logged", 0);
        }

        return true;
    }

    public IEnumerator loadProfilePic_Routine()
    {
        // With an empty link nothing is downloaded and the slider shows noPhoto.
        if (imageLink != string.Empty)
        {
            WWW www = new WWW(imageLink);
            yield return www;
            imageTexture2d = www.texture;
            // Makes a sprite of the full texture with a centred pivot, which populateSlider then
            // shows.
            imageSprite = Sprite.Create(imageTexture2d, new Rect(0, 0, imageTexture2d.width, imageTexture2d.height), new Vector2(.5f, .5f));
        }
        populateSlider();
    }
}
