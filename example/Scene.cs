/*
 * Builds the app's UI tree in code under a Canvas that stays inactive, and gives each panel's
 * manager the objects it works with: input fields, buttons, error and success texts, subpanels and
 * templates. Buttons get their listeners here, mostly calls on the manager of the same panel.
 * Templates live under an inactive Prefabs object, and each panel under Pannels starts hidden with
 * its own Animator. The object names form the paths that App.Find takes, such as
 * Pannels/Login/FindUser/Find.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Builds the app's scene out of the scripts' classes, as the editor's scene file would hold it.</summary>
public static class Scene
{
    /// <summary>
    /// Parent of every template. Build sets it before it calls MessagePrefab, PostPrefab and
    /// AnswerPrefab, which attach their templates under it.
    /// </summary>
    private static Transform prefabs;

    /// <summary>The scene's root, Canvas, built inactive: activating it loads the scene.</summary>
    public static GameObject Build()
    {
        var canvas = new GameObject("Canvas");
        canvas.SetActive(false);
        Transform root = canvas.transform;

        // Managers without a panel of their own sit directly under the root.
        var userInfo = Add<User_Info>("UserInfo", root);
        var interaction = Add<Interaction_Manager>("Interaction", root);
        Add<OneSignalManagers>("OneSignal", root);
        Add<Loader_Admin>("Loader", root);
        var picker = Add<PhotoPickerManager>("Picker", root);
        // Prefabs is inactive, so its templates are off screen, yet each template is itself
        // active. Host.Clone copies activeSelf, so a clone placed under an active parent shows at
        // once.
        prefabs = Obj("Prefabs", root, false).transform;

        GameObject menu = Obj("Menu", root);
        interaction.Menu_Animator = menu.AddComponent<Animator>();
        Button("Toggle", menu, "Menu", interaction.Handle_Panel);
        GameObject slider = Obj("Slider", menu, false);
        userInfo.slider = slider;
        userInfo.Slider_Name = Text("Name", slider);
        userInfo.Slider_LastName = Text("LastName", slider);
        userInfo.Slider_Photo = Add<Image>("Photo", slider.transform);
        // A blank 64x64 texture gives the fallback sprite. The rect covers the whole texture, and
        // the pivot (.5, .5) is its centre.
        var blank = new Texture2D(64, 64);
        userInfo.noPhoto = Sprite.Create(blank, new Rect(0, 0, 64, 64), new Vector2(.5f, .5f));
        // Each entry's name serves as the object name, the label and the string passed on, and it
        // equals a Panel name below, such as "Chat". The foreach variable is fresh on each pass,
        // so each lambda keeps its own name.
        foreach (string name in new[] { "Home", "Chat", "Photos", "Profile", "Quiz", "Questions", "Schedule", "Logistic" })
            Button(name, slider, name, () => interaction.changePanelWithAnim_NoStatic(name));

        GameObject pannels = Obj("Pannels", root);
        interaction.Pannels = pannels;
        Text("Text", Obj("WaitPanel", pannels, false), "Aguarde...");

        // Only FindUser starts active; Register, Auth and the three error texts start hidden. So
        // "tap Pannels/Login/Auth/Enter" is refused as not on the screen until both Auth and the
        // Login panel are activated.
        GameObject login = Panel(pannels, "Login");
        var lm = login.AddComponent<Login_Manager>();
        lm.findUser_Panel = Obj("FindUser", login);
        lm.findUser_Inputfield = Field("Cpf", lm.findUser_Panel);
        Button("Find", lm.findUser_Panel, "Entrar", lm.FindUser);
        lm.findUser_Error = Text("Error", lm.findUser_Panel, "CPF não encontrado.", false).gameObject;
        lm.registerPassword_Panel = Obj("Register", login, false);
        lm.registerPassword_Inputfield = Field("Password", lm.registerPassword_Panel);
        lm.confirmRegisterPassword_Inputfield = Field("Confirm", lm.registerPassword_Panel);
        Button("Register", lm.registerPassword_Panel, "Cadastrar senha", lm.registerPassword);
        lm.registerPassword_Error = Text("Error", lm.registerPassword_Panel, "As senhas não conferem.", false).gameObject;
        lm.authUser_Panel = Obj("Auth", login, false);
        lm.authUser_Inputfield = Field("Password", lm.authUser_Panel);
        Button("Enter", lm.authUser_Panel, "Entrar", lm.userAuth);
        lm.authUser_Error = Text("Error", lm.authUser_Panel, "Senha incorreta.", false).gameObject;
        login.AddComponent<Fields_Clearers>().TextsToClear = new List<TMP_InputField>
            { lm.findUser_Inputfield, lm.registerPassword_Inputfield, lm.confirmRegisterPassword_Inputfield, lm.authUser_Inputfield };

        GameObject home = Panel(pannels, "Home");
        home.AddComponent<Home_Manager>().Title = Text("Title", home);
        // The button is made with no listener because URL_Opener is added to its object only
        // afterwards; openURL is wired to the click next.
        GameObject site = Button("Site", home, "Site do evento", null);
        var opener = site.AddComponent<URL_Opener>();
        opener.url = "https://www.example.com/evento";
        site.GetComponent<Button>().onClick.AddListener(opener.openURL);

        GameObject chat = Panel(pannels, "Chat");
        var cm = chat.AddComponent<Chat_Manager>();
        cm.updateValues = 10;
        cm.OtherUsersMessage_Prefab = MessagePrefab("OtherUserMessage");
        cm.MyUserMessage_Prefab = MessagePrefab("MyMessage");
        GameObject chatScroll = Obj("Scroll", chat);
        cm.scrollView = chatScroll.AddComponent<ScrollRect>();
        GameObject messages = Obj("Messages", chatScroll);
        cm.chatParent = messages.transform;
        // The lambda captures the rebuild component, so each messagesUpdated call runs ForceUpdate
        // on the UI_ForceLayoutToRebuild that sits on Messages.
        var rebuild = messages.AddComponent<UI_ForceLayoutToRebuild>();
        cm.messagesUpdated.AddListener(() => rebuild.ForceUpdate());
        cm.messageBox = Field("MessageBox", chat);
        Button("Send", chat, "Enviar", cm.publishMessage);
        cm.MessageError = Text("Error", chat, "Erro ao carregar as mensagens.", false).gameObject;
        cm.MessageSent = Text("Sent", chat, "Mensagem enviada!", false).gameObject;

        GameObject photos = Panel(pannels, "Photos");
        var pm = photos.AddComponent<Photos_Manager>();
        // The cropper lives on the Photos panel object itself, beside its manager.
        pm.cropper = photos.AddComponent<ImageCropperDemo>();
        pm.photoPicker_Android_IOS = picker;
        pm.updatesInARow = 5;
        pm.refreshRate = 1;
        pm.postPrefab = PostPrefab();
        GameObject feed = Obj("Scroll", photos);
        pm.scrollView = feed.AddComponent<ScrollRect>();
        // The chained assignment makes parent and prefabsParent both the Posts transform inside
        // the feed.
        pm.parent = pm.prefabsParent = Obj("Posts", feed).transform;
        Button("NewPost", photos, "Nova foto", pm.LoadPhoto);
        pm.loadPhotoError = Text("LoadError", photos, "Não foi possível carregar a foto.", false).gameObject;
        pm.uploadPostError = Text("UploadError", photos, "Não foi possível publicar a foto.", false).gameObject;
        pm.uploadPostSucess = Text("UploadSuccess", photos, "Foto publicada!", false).gameObject;
        // The upload panel, with its image, caption and Publicar button, starts hidden.
        pm.uploadPostPanel = Obj("Upload", photos, false);
        pm.postImage = Add<Image>("Image", pm.uploadPostPanel.transform);
        pm.postField = Field("Caption", pm.uploadPostPanel);
        Button("Send", pm.uploadPostPanel, "Publicar", pm.uploadPost);

        GameObject profile = Panel(pannels, "Profile");
        var prm = profile.AddComponent<Profile_Manager>();
        prm.photoPicker_Android_IOS = picker;
        prm.profileImage = Add<Image>("Photo", profile.transform);
        prm.FirstName = Text("FirstName", profile);
        prm.LastName = Text("LastName", profile);
        prm.LoadPhoto_Button = Button("LoadPhoto", profile, "Carregar foto", prm.LoadPhoto);
        prm.UploadPhoto_Button = Button("UploadPhoto", profile, "Enviar foto", prm.UploadPhoto);
        // UploadPhoto is hidden at start, so of the two photo buttons only LoadPhoto can be tapped
        // at first.
        prm.UploadPhoto_Button.SetActive(false);
        prm.Load_Photo_error = Text("LoadError", profile, "Não foi possível carregar a foto.", false).gameObject;
        prm.Upload_Photo_error = Text("UploadError", profile, "Não foi possível enviar a foto.", false).gameObject;
        prm.Upload_Photo_sucess = Text("UploadSuccess", profile, "Foto atualizada!", false).gameObject;
        Button("Logout", profile, "Sair", prm.Logout);

        GameObject quiz = Panel(pannels, "Quiz");
        var qm = quiz.AddComponent<Quiz_Manager>();
        qm.Camera_Panel = Obj("CodePanel", quiz);
        qm.QuizCode = Field("Code", qm.Camera_Panel);
        Button("Send", qm.Camera_Panel, "Enviar", qm.GetQuiz);
        qm.Quiz_Code_Tip = Text("Tip", qm.Camera_Panel, "Digite o código do quiz.").gameObject;
        qm.Quiz_Code_Error = Text("Error", qm.Camera_Panel, "Código inválido.", false).gameObject;
        // The code panel starts shown and the questions panel hidden. Inside the questions panel
        // only PreQuiz starts active, while Question, NextQuestion and LastQuestion start hidden.
        qm.Questions_Panel = Obj("QuestionsPanel", quiz, false);
        var qh = qm.Questions_Panel.AddComponent<Question_Handler>();
        // The two managers hold each other: question_Handler points one way and quiz_manager
        // points back.
        qm.question_Handler = qh;
        qh.quiz_manager = qm;
        qh.AnswerPrefab = AnswerPrefab();
        qh.Pre_Quiz_Panel = Obj("PreQuiz", qm.Questions_Panel);
        qh.Question_Panel = Obj("Question", qm.Questions_Panel, false);
        qh.QuestionField = Text("Text", qh.Question_Panel);
        qh.answerParent = Obj("Answers", qh.Question_Panel).transform;
        qh.Next_Question_Panel = Obj("NextQuestion", qm.Questions_Panel, false);
        qh.Last_Question_Panel = Obj("LastQuestion", qm.Questions_Panel, false);
        Text("Text", qh.Pre_Quiz_Panel, "Pronto para o quiz?");
        // Start hides PreQuiz and shows Question through the two-object Show below; Next does the
        // same from NextQuestion.
        Button("Start", qh.Pre_Quiz_Panel, "Começar", () => Show(qh.Question_Panel, qh.Pre_Quiz_Panel));
        Text("Text", qh.Next_Question_Panel, "Resposta enviada!");
        Button("Next", qh.Next_Question_Panel, "Próxima", () => Show(qh.Question_Panel, qh.Next_Question_Panel));
        Text("Text", qh.Last_Question_Panel, "Fim do quiz!");
        Button("End", qh.Last_Question_Panel, "Voltar", qh.endPhase);

        GameObject questions = Panel(pannels, "Questions");
        var qsm = questions.AddComponent<Questions_Manager>();
        // Open, Closed, Sent and Error all start hidden, so this panel shows none of them until
        // one is activated.
        qsm.AvaliablePanel = Obj("Open", questions, false);
        qsm.message = Field("Message", qsm.AvaliablePanel);
        Button("Send", qsm.AvaliablePanel, "Enviar", qsm.SendMessage);
        qsm.UnavaliablePanel = Text("Closed", questions, "As perguntas estão fechadas.", false).gameObject;
        qsm.messageSentPanel = Text("Sent", questions, "Pergunta enviada!", false).gameObject;
        qsm.messageErrorPanel = Text("Error", questions, "Não foi possível enviar a pergunta.", false).gameObject;

        GameObject schedule = Panel(pannels, "Schedule");
        var sm = schedule.AddComponent<Schedule_Manager>();
        sm.dateParent = Obj("Dates", schedule).transform;
        sm.scrollParent = Obj("List", Obj("Scroll", schedule)).transform;
        // The pool's own object is inactive, and ObjectPool parents its clones under it. A pooled
        // row therefore stays off screen, though it is active itself, until it is moved elsewhere.
        sm.schedulePool = Add<ObjectPool>("Pool", schedule.transform, false);
        // With an empty label and no listener, the date template is a bare button placed among the
        // templates.
        GameObject date = Button("Date", prefabs.gameObject, "", null);
        date.AddComponent<Date_Content>();
        sm.datePrefab = date;
        var row = Add<Schedule_Content>("Row", prefabs);
        row.Time = Text("Time", row.gameObject);
        row.Title = Text("Title", row.gameObject);
        sm.schedulePool.pooledObject = row.gameObject;

        GameObject logistic = Panel(pannels, "Logistic");
        var lgm = logistic.AddComponent<Logistic_Manager>();
        lgm.flight1 = Text("Flight1", logistic);
        lgm.flight2 = Text("Flight2", logistic);

        return canvas;
    }

    /// <summary>
    /// Hides first and then shows, so passing the same object twice leaves it shown.
    /// </summary>
    private static void Show(GameObject shown, GameObject hidden)
    {
        hidden.SetActive(false);
        shown.SetActive(true);
    }

    /// <summary>
    /// Passing false to SetParent keeps the new object's local position, rotation and scale instead
    /// of its world placement.
    /// </summary>
    private static GameObject Obj(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    private static GameObject Obj(string name, GameObject parent, bool active = true) => Obj(name, parent.transform, active);

    /// <summary>
    /// Each call makes a fresh child object that holds one new component.
    /// </summary>
    private static T Add<T>(string name, Transform parent, bool active = true) where T : Component => Obj(name, parent, active).AddComponent<T>();

    private static GameObject Panel(GameObject pannels, string name)
    {
        // Every panel starts hidden and gets an Animator, whose state App.Show prints.
        GameObject panel = Obj(name, pannels, false);
        panel.AddComponent<Animator>();
        return panel;
    }

    private static TextMeshProUGUI Text(string name, GameObject parent, string text = "", bool active = true)
    {
        var t = Add<TextMeshProUGUI>(name, parent.transform, active);
        t.text = text;
        return t;
    }

    private static TMP_InputField Field(string name, GameObject parent) => Add<TMP_InputField>(name, parent.transform);

    /// <summary>
    /// A null onClick leaves the button without a listener, as for Site, which gets one later, and
    /// for the date template.
    /// </summary>
    private static GameObject Button(string name, GameObject parent, string label, UnityAction onClick)
    {
        var button = Add<Button>(name, parent.transform);
        Text("Text", button.gameObject, label);
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button.gameObject;
    }

    private static GameObject MessagePrefab(string name)
    {
        var message = Add<ChatMessage_Content>(name, prefabs);
        ((RectTransform)message.transform).sizeDelta = new Vector2(300, 40);
        message.Name_Text = Text("Name", message.gameObject);
        message.Date_Text = Text("Date", message.gameObject);
        message.MessageBody_Text = Text("Body", message.gameObject);
        // y drops by 25 before each use, so Name, Date and Body sit at y 15, -10 and -35, one row
        // apart.
        float y = 40;
        foreach (var text in new[] { message.Name_Text, message.Date_Text, message.MessageBody_Text })
        {
            ((RectTransform)text.transform).sizeDelta = new Vector2(280, 20);
            text.transform.localPosition = new Vector3(0, y -= 25, 0);
        }
        message.gameObject.AddComponent<UI_CustomFitter>().height = true;
        return message.gameObject;
    }

    private static GameObject PostPrefab()
    {
        var post = Add<Timeline_Content>("Post", prefabs);
        // Panel is the post's own root object.
        post.Panel = post.gameObject;
        post.userphoto = Add<Image>("UserPhoto", post.transform);
        post.Name = Text("Name", post.gameObject);
        post.Time = Text("Time", post.gameObject);
        post.postPhoto = Add<Image>("Photo", post.transform);
        post.Post = Text("Description", post.gameObject);
        return post.gameObject;
    }

    private static GameObject AnswerPrefab()
    {
        var answer = Add<Answer_Content>("Answer", prefabs);
        // App.Show reports an answer as (faded) when this CanvasGroup's alpha is below 1.
        answer.gameObject.AddComponent<CanvasGroup>();
        answer.answerBody = Text("Text", answer.gameObject);
        // Host.Clone rebinds copied UnityEvent listeners whose target is inside the cloned tree.
        // So when onClick is copied that way, a clone's button calls the clone's own sendAnswer,
        // not the template's.
        answer.gameObject.AddComponent<Button>().onClick.AddListener(answer.sendAnswer);
        return answer.gameObject;
    }
}
