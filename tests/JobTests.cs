/*
 * Drives the whole app through scripted taps, typing, scrolling and file picks, and checks what
 * the screens show and what the server object ends up holding. Each class except ComponentTests
 * derives from AppTest, which provides StartApp, Login, Do, Until, Shown, Text and the server.
 * QuizErrorTests and ClosedQuestionsTests pass a function to the base constructor that rewrites
 * the seed JSON text before the server loads it. ComponentTests instead builds bare GameObjects
 * under one scene root and destroys that root in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Covers what happens on start: which panel opens, the point values read from the server,
/// restoring a saved login, push setup and the cached event info.
/// </summary>
public class StartTests : AppTest
{
    [Fact]
    public void FirstStartOpensLoginAndReadsTheAppPoints()
    {
        StartApp();
        Assert.True(Shown("Pannels/Login/FindUser"));
        Assert.False(Shown("Menu/Slider"));
        var user = UnityEngine.Object.FindObjectOfType<User_Info>();
        // The point values arrive after start, so the test waits for the photo points to become
        // nonzero before comparing all three.
        Until(() => user.ProfilePhotoUploadPoints != 0);
        Assert.Equal((10, 2, 5), (user.TimelinePostPoints, user.ChatMessagePoints, user.ProfilePhotoUploadPoints));
    }

    [Fact]
    public void SavedLoginRestoresTheUserOnceTheStatusMarkIsKept()
    {
        StartApp();
        Login("11122233344", "1234");
        // The first restart after a login still lands on the Login panel with "logged" at 0. Only
        // after logging in a second time does the following start restore the user on Home.
        StartApp();
        Assert.True(Shown("Pannels/Login"));
        Assert.Equal(0, PlayerPrefs.GetInt("logged"));
        Login("11122233344", "1234");
        StartApp();
        Assert.True(Shown("Pannels/Home"));
        Assert.Equal("Bem vindo\nAna!", Text("Pannels/Home/Title"));
        Assert.Equal("Ana", Text("Menu/Slider/Name"));
    }

    [Fact]
    public void PushIsRegisteredAtStart()
    {
        // The app id is cleared first, so the assertion below can only pass if StartApp sets it
        // again.
        OneSignal.appId = null;
        StartApp();
        Assert.Equal("YOUR_ONESIGNAL_APP_ID", OneSignal.appId);
        Assert.NotNull(OneSignal.notificationOpened);
    }

    [Fact]
    public void EventInfoIsCachedAndRefreshedOnlyWhenTheServerHasANewerOne()
    {
        StartApp();
        Until(() => PlayerPrefs.HasKey("eventInfo"));
        Assert.Equal(2, (int)JsonMapper.ToObject(PlayerPrefs.GetString("eventInfo"))["version"]);

        // The cache is overwritten with the same version but another name. Because that text
        // survives the next start, a start with an equal version keeps the cache as it is.
        PlayerPrefs.SetString("eventInfo", "{\"version\":2,\"name\":\"cached\"}");
        StartApp();
        // The hidden WaitPanel marks the end of the start-up check. Asserting any earlier could
        // pass before the refresh had a chance to run.
        Until(() => !Shown("WaitPanel"));
        Assert.Equal("{\"version\":2,\"name\":\"cached\"}", PlayerPrefs.GetString("eventInfo"));

        // An older version 1 in the cache is replaced by the server's version 2.
        PlayerPrefs.SetString("eventInfo", "{\"version\":1,\"name\":\"old\"}");
        StartApp();
        Until(() => !PlayerPrefs.GetString("eventInfo").Contains("old"));
        Assert.Equal(2, (int)JsonMapper.ToObject(PlayerPrefs.GetString("eventInfo"))["version"]);
    }
}

public class LoginTests : AppTest
{
    [Fact]
    public void FirstAccessRegistersAPasswordTypedTwiceAlike()
    {
        StartApp();
        Do("type Pannels/Login/FindUser/Cpf 55566677788");
        // The next line expects WaitPanel still shown right after this tap, so the lookup's reply
        // has not yet been handled at that point.
        App.Do("tap Pannels/Login/FindUser/Find");
        Assert.True(Shown("WaitPanel"));
        Until(() => Shown("Pannels/Login/Register"));
        Assert.False(Shown("WaitPanel"));
        // "abc" and "abd" differ, so registration shows its error and attendee 2's stored password
        // stays empty.
        Do("type Pannels/Login/Register/Password abc", "type Pannels/Login/Register/Confirm abd", "tap Pannels/Login/Register/Register");
        Assert.True(Shown("Pannels/Login/Register/Error"));
        Assert.Equal("", (string)server.Attendee("2")["pwd"]);

        // Only Confirm is retyped; Password still holds "abc", so both fields now match.
        Do("type Pannels/Login/Register/Confirm abc", "tap Pannels/Login/Register/Register");
        Until(() => Shown("Pannels/Home"));
        Assert.Equal("abc", (string)server.Attendee("2")["pwd"]);
        Assert.True(Shown("Menu/Slider"));
    }

    [Fact]
    public void UnknownCpfAndWrongPasswordShowTheirErrors()
    {
        StartApp();
        // A CPF the server doesn't know shows the FindUser error and never reaches the password
        // step.
        Do("type Pannels/Login/FindUser/Cpf 00000000000", "tap Pannels/Login/FindUser/Find");
        Until(() => Shown("Pannels/Login/FindUser/Error"));
        Assert.False(Shown("Pannels/Login/Auth"));

        Do("type Pannels/Login/FindUser/Cpf 11122233344", "tap Pannels/Login/FindUser/Find");
        Until(() => Shown("Pannels/Login/Auth"));
        Do("type Pannels/Login/Auth/Password 9999", "tap Pannels/Login/Auth/Enter");
        Until(() => Shown("Pannels/Login/Auth/Error"));
        Assert.False(Shown("Pannels/Home"));

        Do("type Pannels/Login/Auth/Password 1234", "tap Pannels/Login/Auth/Enter");
        Until(() => Shown("Pannels/Home"));
        Assert.False(Shown("Pannels/Login"));
    }
}

public class ScreenTests : AppTest
{
    [Fact]
    public void HomeGreetsAndTheMenuOpensEachPanel()
    {
        StartApp();
        Login("11122233344", "1234");
        Assert.Equal("Bem vindo\nAna!", Text("Pannels/Home/Title"));
        Assert.Equal("Ana", Text("Menu/Slider/Name"));
        Assert.Equal(64, Picture("Menu/Slider/Photo").texture.width);

        var menu = App.Find("Menu").GetComponent<Animator>();
        // Each Toggle tap flips the menu animator between Fade_In and Fade_Out.
        Do("tap Menu/Toggle");
        Assert.Equal("Fade_In", menu.state);
        Do("tap Menu/Toggle");
        Assert.Equal("Fade_Out", menu.state);
        // Home comes last, so the loop ends on the panel the app starts on.
        foreach (string panel in new[] { "Chat", "Photos", "Profile", "Quiz", "Questions", "Schedule", "Logistic", "Home" })
        {
            Do("tap Menu/Toggle", "tap Menu/Slider/" + panel);
            Assert.Equal("Fade_Out", menu.state);
            // The panel's children are filtered by activeSelf, so exactly one child, the chosen
            // panel, may be active after each menu tap.
            Assert.Equal(new[] { panel }, App.Find("Pannels").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        }
    }

    [Fact]
    public void SiteButtonOpensTheEventsAddress()
    {
        StartApp();
        Login("11122233344", "1234");
        // Output captures the log during the tap; the opened address shows up there as an OpenURL
        // line.
        Assert.Contains("OpenURL: https://www.example.com/evento", Output(() => Do("tap Pannels/Home/Site")));
    }

    [Fact]
    public void LogisticsShowsTheUsersTwoFlights()
    {
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Logistic");
        Assert.Equal("G3 1402 - GRU 08:15 > REC 11:20", Text("Pannels/Logistic/Flight1"));
        Assert.Equal("G3 1403 - REC 18:40 > GRU 22:05", Text("Pannels/Logistic/Flight2"));
    }

    [Fact]
    public void ScheduleHasADayButtonPerDayEachFillingTheList()
    {
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Schedule");
        // Each day becomes a cloned Date button; "#2" in the path refers to the second child of
        // the same name.
        Until(() => Under<Button>("Pannels/Schedule/Dates").Length == 2);
        Assert.Equal("5/3", Text("Pannels/Schedule/Dates/Date(Clone)/Text"));
        Assert.Equal("6/3", Text("Pannels/Schedule/Dates/Date(Clone)#2/Text"));

        Do("tap Pannels/Schedule/Dates/Date(Clone)");
        // Each row's text is the Time text and the Title text joined by a space. The Time text
        // itself holds the two spaces before the dash.
        Assert.Equal(new[] { "09:00  - 10:30 Abertura", "11:00  - 12:00 Palestra principal" },
            Under<Schedule_Content>("Pannels/Schedule/Scroll/List").Select(r => r.Time.text + " " + r.Title.text));
        Do("tap Pannels/Schedule/Dates/Date(Clone)#2");
        Assert.Equal(new[] { "09:30  - 11:00 Mesa redonda" },
            Under<Schedule_Content>("Pannels/Schedule/Scroll/List").Select(r => r.Time.text + " " + r.Title.text));
    }
}

public class ChatTests : AppTest
{
    /// <summary>
    /// Reads the bodies of the shown messages in child order, oldest at the top.
    /// </summary>
    private static string[] Messages() => Under<ChatMessage_Content>("Pannels/Chat/Scroll/Messages").Select(m => m.MessageBody_Text.text).ToArray();

    [Fact]
    public void ChatShowsTheNewestPollsForNewOnesAndLoadsOlderAtTheTop()
    {
        // Twelve messages from user 3 exist before the app starts.
        for (int i = 1; i <= 12; i++)
            Post("messages/add", "idUser=3&message=m" + i);
        StartApp();
        Login("11122233344", "1234");
        string log = Output(() =>
        {
            Do("tap Menu/Slider/Chat");
            Until(() => Messages().Length == 10);
            Host.Run(1);
        });
        // Only the newest ten are shown at first: Range(3, 10) gives m3 through m12, oldest first.
        Assert.Equal(Enumerable.Range(3, 10).Select(i => "m" + i), Messages());
        Assert.Equal("Carla", Under<ChatMessage_Content>("Pannels/Chat/Scroll/Messages")[0].Name_Text.text);
        Assert.Contains("updated layout", log);
        Assert.Equal(70, ((RectTransform)App.Find("Pannels/Chat/Scroll/Messages/12").transform).sizeDelta.y);

        Post("messages/add", "idUser=3&message=novidade");
        // The second argument gives the wait enough time for a poll to fetch the new message.
        Until(() => Messages().Last() == "novidade", 6);

        // Scrolling to the top loads the older ones. Ten shown plus "novidade" makes eleven, and
        // m1 and m2 bring it to thirteen.
        Do("scroll Pannels/Chat/Scroll 1");
        Until(() => Messages().Length == 13);
        Assert.Equal(new[] { "m1", "m2", "m3" }, Messages().Take(3));

        // An empty reply from the server is the text "false" (see the empty chat check below).
        // This message body contains that word and must still be shown.
        Post("messages/add", "idUser=3&message=isso é false");
        Until(() => Messages().Last() == "isso é false", 6);
        // A reply that starts with a message already shown.
        Post("messages/add", "idUser=3&message=nova");
        // The callback is fed a reply with the newest two messages. The first of them is already
        // shown, so only "nova" is appended and nothing is duplicated.
        App.Find("Pannels/Chat").GetComponent<Chat_Manager>().GetMessagesCallback(Post("messages/get", "quantity=2"));
        Host.Frame();
        Assert.Equal(new[] { "isso é false", "nova" }, Messages().TakeLast(2));
    }

    [Fact]
    public void SendingAddsTheMessageWithTheChatPointsAndAnEmptyBoxSendsNothing()
    {
        StartApp();
        Login("11122233344", "1234");
        // Send with an empty box adds nothing. A second later the server still answers "false" for
        // the message list.
        Do("tap Menu/Slider/Chat", "tap Pannels/Chat/Send");
        Host.Run(1);
        Assert.Equal("false", Post("messages/get", "quantity=10"));

        Do("type Pannels/Chat/MessageBox Bom dia");
        App.Do("tap Pannels/Chat/Send");
        // Sending doesn't bring up WaitPanel, unlike the login lookup.
        Assert.False(Shown("WaitPanel"));
        Until(() => Messages().SequenceEqual(new[] { "Bom dia" }));
        // 2 matches the chat message points read at start.
        Assert.Equal(2, Points(1));
        Assert.Equal("", App.Find("Pannels/Chat/MessageBox").GetComponent<TMPro.TMP_InputField>().text);

        // The chat is left while the send is under way.
        Do("type Pannels/Chat/MessageBox Oi");
        // The send is still pending when the user leaves the chat and comes back. The list must
        // then hold each message once.
        App.Do("tap Pannels/Chat/Send");
        Do("tap Menu/Slider/Home", "tap Menu/Slider/Chat");
        Until(() => Messages().SequenceEqual(new[] { "Bom dia", "Oi" }));
    }

    [Fact]
    public void SendingAndPollingGoOnOnceTheServerIsBack()
    {
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Chat");
        Host.Run(1);
        // The chat is already open and polling when the server stops, so the failed send shows the
        // error panel after 5.5 seconds.
        server.Stop();
        Do("type Pannels/Chat/MessageBox Bom dia", "tap Pannels/Chat/Send");
        Host.Run(5.5f);
        Assert.True(Shown("Pannels/Chat/Error"));

        StartServer();
        Post("messages/add", "idUser=3&message=voltou");
        // After the restart the list is exactly "voltou": polling resumes, and the message that
        // failed to send doesn't appear.
        Until(() => Messages().SequenceEqual(new[] { "voltou" }), 6);
    }
}

public class PhotoTests : AppTest
{
    /// <summary>
    /// Reads the caption text of each shown post, top first.
    /// </summary>
    private static string[] Posts() => Under<Timeline_Content>("Pannels/Photos/Scroll/Posts").Select(p => p.Post.text).ToArray();

    /// <summary>Another attendee's app posts count pictures, the i-th with that caption (none when null).</summary>
    private void PostPhotos(int count, Func<int, string> caption)
    {
        // One 20 by 10 picture is reused for every post. The base64 text is escaped because its
        // '+', '/' and '=' would otherwise be misread in the form body.
        string image = Uri.EscapeDataString(Convert.ToBase64String(File.ReadAllBytes(PictureFile("p.jpg", 20, 10))));
        for (int i = 1; i <= count; i++)
            Post("photos/add", "idUser=3&maxWidth=20&maxHeight=10&image=" + image + (caption(i) == null ? "" : "&description=" + caption(i)));
    }

    [Fact]
    public void FeedLoadsBatchesNewestFirstAndTheNextAtTheEnd()
    {
        // Odd-numbered captions end in " false", so captions containing that word are shown too.
        PostPhotos(7, i => "p" + i + (i % 2 == 1 ? " false" : ""));
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Photos");
        Until(() => Posts().Length == 5);
        // The first batch holds the five newest posts, newest first.
        Assert.Equal(new[] { "p7 false", "p6", "p5 false", "p4", "p3 false" }, Posts());
        Assert.Equal("CARLA REIS", Text("Pannels/Photos/Scroll/Posts/Post(Clone)/Name"));
        Until(() => Picture("Pannels/Photos/Scroll/Posts/Post(Clone)/Photo") != null);
        Assert.Equal(20, Picture("Pannels/Photos/Scroll/Posts/Post(Clone)/Photo").texture.width);

        // Without scrolling, half a second later the feed still holds only the first batch.
        Host.Run(0.5f);
        Assert.Equal(5, Posts().Length);
        // Scrolling to the bottom (position 0) loads the remaining two.
        Do("scroll Pannels/Photos/Scroll 0");
        Until(() => Posts().Length == 7);
        Assert.Equal(new[] { "p2", "p1 false" }, Posts().Skip(5));

        var newest = Under<Timeline_Content>("Pannels/Photos/Scroll/Posts")[0];
        Do("tap Menu/Slider/Home", "tap Menu/Slider/Photos");
        // Leaving the panel and opening it again clears the photo texture of an earlier post
        // object.
        Assert.True(newest.photoTex == null);
    }

    [Fact]
    public void APostThatCantBeReadEndsItsBatchAndTheNextStillLoads()
    {
        // Post 5 has no description field. The first batch stops at three entries, the third being
        // that post with empty text, and the next scroll still loads p4 to p1.
        PostPhotos(7, i => i == 5 ? null : "p" + i);
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Photos");
        Until(() => Posts().Length == 3);
        Do("scroll Pannels/Photos/Scroll 0");
        Until(() => Posts().Length == 7);
        Assert.Equal(new[] { "p7", "p6", "", "p4", "p3", "p2", "p1" }, Posts());
    }

    [Fact]
    public void NewPostIsCroppedEncodedAndUploadedWithTheTimelinePoints()
    {
        PostPhotos(6, i => "p" + i);
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Photos");
        Until(() => Posts().Length == 5);
        Do("pick " + PictureFile("beach.png", 30, 20), "tap Pannels/Photos/NewPost");
        Until(() => Shown("Pannels/Photos/Upload"));
        // The upload preview keeps the picked picture's width of 30.
        Assert.Equal(30, Picture("Pannels/Photos/Upload/Image").texture.width);

        // Send is tapped with the caption empty. The list awaited below goes from Praia straight
        // to p6, so this tap adds no post.
        Do("tap Pannels/Photos/Upload/Send");
        Host.Run(0.5f);
        Assert.Contains("p6", Post("photos/get", ""));

        Do("type Pannels/Photos/Upload/Caption Praia", "tap Pannels/Photos/Upload/Send");
        Until(() => Posts().SequenceEqual(new[] { "Praia", "p6", "p5", "p4", "p3" }));
        Assert.True(Shown("Pannels/Photos/UploadSuccess"));
        Assert.False(Shown("Pannels/Photos/Upload"));
        // 10 matches the timeline post points read at start.
        Assert.Equal(10, Points(1));
        Until(() => Picture("Pannels/Photos/Scroll/Posts/Post(Clone)/Photo") != null);
        Assert.Equal(20, Picture("Pannels/Photos/Scroll/Posts/Post(Clone)/Photo").texture.height);
    }

    [Fact]
    public void FileThatIsNeitherJpegNorPngShowsTheLoadError()
    {
        StartApp();
        Login("11122233344", "1234");
        // A plain text file is picked, which is neither JPEG nor PNG.
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a picture");
        Do("tap Menu/Slider/Photos", "pick " + Path.Combine(dir, "notes.txt"), "tap Pannels/Photos/NewPost");
        Until(() => Shown("Pannels/Photos/LoadError"));
        Assert.False(Shown("Pannels/Photos/Upload"));
    }
}

public class ProfileTests : AppTest
{
    [Fact]
    public void NewPhotoIsUploadedAndReadBackWithThePointsAndLogoutClearsAll()
    {
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Profile");
        Assert.Equal(("Ana", "Souza"), (Text("Pannels/Profile/FirstName"), Text("Pannels/Profile/LastName")));

        Do("pick " + PictureFile("me.jpg", 40, 30), "tap Pannels/Profile/LoadPhoto");
        Assert.True(Shown("Pannels/Profile/UploadPhoto"));
        Do("tap Pannels/Profile/UploadPhoto");
        Until(() => Shown("Pannels/Profile/UploadSuccess"));
        // The menu photo is read back from the server, so it reaches the picked picture's width of
        // 40 only once the upload and reload are done.
        Until(() => Picture("Menu/Slider/Photo").texture.width == 40);
        // The attendee's photo is stored as an address under the environment url's "pictures/"
        // path.
        Assert.StartsWith(PelveTro.API.Enviroment.url + "pictures/", (string)server.Attendee("1")["photo"]);
        // 5 matches the profile photo points read at start.
        Until(() => Points(1) == 5);

        // Logout returns to FindUser without the menu, removes the "logged" key and empties the
        // CPF field.
        Do("tap Pannels/Profile/Logout");
        Assert.True(Shown("Pannels/Login/FindUser"));
        Assert.False(Shown("Menu/Slider"));
        Assert.False(PlayerPrefs.HasKey("logged"));
        Assert.Equal("", App.Find("Pannels/Login/FindUser/Cpf").GetComponent<TMPro.TMP_InputField>().text);
    }
}

public class QuizTests : AppTest
{
    [Fact]
    public void EachAnswerFadesTheOthersSendsItsPointsAndTheLastLeadsHome()
    {
        StartApp();
        Login("11122233344", "1234");
        // An unknown code shows the code error and keeps the questions panel hidden.
        Do("tap Menu/Slider/Quiz", "type Pannels/Quiz/CodePanel/Code NOPE", "tap Pannels/Quiz/CodePanel/Send");
        Until(() => Shown("Pannels/Quiz/CodePanel/Error"));
        Assert.False(Shown("Pannels/Quiz/QuestionsPanel"));

        // A quiz left before its end, then loaded again.
        Do("type Pannels/Quiz/CodePanel/Code QUIZ1", "tap Pannels/Quiz/CodePanel/Send");
        Until(() => Shown("Pannels/Quiz/QuestionsPanel/PreQuiz"));
        // Leaving the quiz at its pre-quiz step and entering the code again starts the quiz anew.
        Do("tap Menu/Slider/Home", "tap Menu/Slider/Quiz");
        Do("type Pannels/Quiz/CodePanel/Code QUIZ1", "tap Pannels/Quiz/CodePanel/Send");
        Until(() => Shown("Pannels/Quiz/QuestionsPanel/PreQuiz"));
        Do("tap Pannels/Quiz/QuestionsPanel/PreQuiz/Start");
        Assert.Equal("Em que cidade acontece o evento?", Text("Pannels/Quiz/QuestionsPanel/Question/Text"));
        var answers = Under<Answer_Content>("Pannels/Quiz/QuestionsPanel/Question/Answers");
        Assert.Equal(new[] { "Recife", "Natal", "Salvador" }, answers.Select(a => a.answerBody.text));

        // The second tap comes after an answer is already chosen: the chosen answer keeps alpha 1
        // and the others fade to 0.
        Do("tap Pannels/Quiz/QuestionsPanel/Question/Answers/Answer(Clone)", "tap Pannels/Quiz/QuestionsPanel/Question/Answers/Answer(Clone)#2");
        Assert.Equal(new[] { 1f, 0f, 0f }, answers.Select(a => a.GetComponent<CanvasGroup>().alpha));
        Until(() => Shown("Pannels/Quiz/QuestionsPanel/NextQuestion"));
        Assert.Equal(10, Points(1));

        Do("tap Pannels/Quiz/QuestionsPanel/NextQuestion/Next");
        Assert.Equal("Quantos dias dura o evento?", Text("Pannels/Quiz/QuestionsPanel/Question/Text"));
        Do("tap Pannels/Quiz/QuestionsPanel/Question/Answers/Answer(Clone)#2");
        Until(() => Shown("Pannels/Quiz/QuestionsPanel/LastQuestion"));
        // The total rises from 10 to 30, so this answer added 20.
        Assert.Equal(30, Points(1));
        Do("tap Pannels/Quiz/QuestionsPanel/LastQuestion/End");
        Assert.True(Shown("Pannels/Home"));
    }
}

public class QuizErrorTests : AppTest
{
    /// <summary>
    /// Adds a quiz with code QUIZ2 that has a question but no answers, placed first in the seed's
    /// quiz list.
    /// </summary>
    public QuizErrorTests() : base(seed => seed.Replace("\"quiz\": [", "\"quiz\": [ { \"id\": 9, \"code\": \"QUIZ2\", \"dificulty\": 1, \"question\": \"Sem respostas\" },")) { }

    [Fact]
    public void AQuizThatCantBeReadShowsTheErrorAndARejectedAnswerStillMovesOn()
    {
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Quiz", "type Pannels/Quiz/CodePanel/Code QUIZ2", "tap Pannels/Quiz/CodePanel/Send");
        Until(() => Shown("Pannels/Quiz/CodePanel/Error"));

        Do("type Pannels/Quiz/CodePanel/Code QUIZ1", "tap Pannels/Quiz/CodePanel/Send");
        Until(() => Shown("Pannels/Quiz/QuestionsPanel/PreQuiz"));
        Do("tap Pannels/Quiz/QuestionsPanel/PreQuiz/Start");
        Assert.Equal("Em que cidade acontece o evento?", Text("Pannels/Quiz/QuestionsPanel/Question/Text"));

        // With the attendee's id set to 0, the answer below is rejected, yet the quiz still moves
        // on to the next question.
        server.Attendee("1")["id"] = 0; // the server no longer knows the attendee
        Do("tap Pannels/Quiz/QuestionsPanel/Question/Answers/Answer(Clone)");
        Until(() => Shown("Pannels/Quiz/QuestionsPanel/NextQuestion"));
    }
}

public class QuestionsTests : AppTest
{
    [Fact]
    public void QuestionToThePresentersIsSentWhileOpen()
    {
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Questions");
        Until(() => Shown("Pannels/Questions/Open"));
        Do("type Pannels/Questions/Open/Message Qual o horário do almoço?", "tap Pannels/Questions/Open/Send");
        Until(() => Shown("Pannels/Questions/Sent"));
        // The server keeps exactly one question, holding the typed text.
        Assert.Equal("Qual o horário do almoço?", (string)server.questions.Single()["message"]);
        Assert.Equal("", App.Find("Pannels/Questions/Open/Message").GetComponent<TMPro.TMP_InputField>().text);
    }

    [Fact]
    public void UnreachableServerShowsQuestionsClosed()
    {
        StartApp();
        Login("11122233344", "1234");
        // The server stops after login, so opening Questions shows Closed and hides WaitPanel.
        server.Stop();
        Do("tap Menu/Slider/Questions");
        Until(() => Shown("Pannels/Questions/Closed"));
        Assert.False(Shown("WaitPanel"));
    }
}

public class ClosedQuestionsTests : AppTest
{
    /// <summary>
    /// Turns the seed's questionsOpen flag off, so Questions shows its closed state.
    /// </summary>
    public ClosedQuestionsTests() : base(seed => seed.Replace("\"questionsOpen\": true", "\"questionsOpen\": false")) { }

    [Fact]
    public void ClosedQuestionsShowTheClosedPanel()
    {
        StartApp();
        Login("11122233344", "1234");
        Do("tap Menu/Slider/Questions");
        Until(() => Shown("Pannels/Questions/Closed"));
        Assert.False(Shown("Pannels/Questions/Open"));
    }
}

public class ComponentTests : IDisposable
{
    private readonly GameObject scene = new GameObject("Scene");

    [Fact]
    public void ContentManagerAddsMoreItemsWhenScrolledNearTheEnd()
    {
        var holder = new GameObject("Prefabs");
        holder.transform.SetParent(scene.transform);
        // The prefab sits under an inactive holder outside the list, so only the list's children
        // are counted.
        holder.SetActive(false);
        var prefab = new GameObject("Item");
        prefab.transform.SetParent(holder.transform);
        var list = new GameObject("List");
        list.transform.SetParent(scene.transform);
        for (int i = 0; i < 2; i++)
            new GameObject("Item").transform.SetParent(list.transform);
        var content = new GameObject("Content");
        content.transform.SetParent(scene.transform);
        var manager = content.AddComponent<ContentManager>();
        manager.scrollView = content.AddComponent<ScrollRect>();
        // Position 1 is the top of the scroll view, where no more items are added.
        manager.scrollView.verticalNormalizedPosition = 1;
        manager.postPrefab = prefab;
        manager.parent = list.transform;
        manager.loadMoreContentAmount = 3;

        Host.Run(3.5f);
        Assert.Equal(2, list.transform.childCount);
        manager.scrollView.verticalNormalizedPosition = 0.1f;
        Host.Run(3.5f);
        // Near the bottom (0.1) one batch of loadMoreContentAmount items is added: 2 plus 3 gives
        // 5.
        Assert.Equal(5, list.transform.childCount);
    }

    [Fact]
    public void ImageConverterWritesTheTextureAsBase64ToTheDataFolder()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // The converter writes its output under Application.dataPath, so the test points that at a
        // temporary folder.
        Application.dataPath = dir;
        var converter = new GameObject("Converter");
        converter.transform.SetParent(scene.transform);
        converter.AddComponent<ImageConverter_Test>().tex = new Texture2D(16, 8);
        Host.Frame();
        var written = new Texture2D(1, 1);
        // The file must hold a single line whose base64 decodes into an image of the texture's
        // size.
        Assert.True(written.LoadImage(Convert.FromBase64String(File.ReadAllLines(Path.Combine(dir, "voting-results.txt")).Single())));
        Assert.Equal((16, 8), (written.width, written.height));
        Directory.Delete(dir, true);
    }

    public void Dispose()
    {
        // Destroy takes effect at the end of a frame, so Host.Frame runs one to remove the scene
        // before the next test.
        UnityEngine.Object.Destroy(scene);
        Host.Frame();
    }
}
