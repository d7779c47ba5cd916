/*
 * Shows one quiz answer and reports the player's choice to a Question_Handler. populateAnswer must
 * run first to fill the text and the handler. sendAnswer then hides the sibling answers, waits two
 * seconds and passes this component to getAnswer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TMPro;

public class Answer_Content : MonoBehaviour
{
    public TextMeshProUGUI answerBody;
    public int id;
    public int idQuizz;
    public int points;
    public string answer;
    private Question_Handler question_handler;

   /// <summary>
   /// Static, so every answer shares it: the first click locks out all the others until any answer
   /// is enabled again.
   /// </summary>
   public static bool answered;

   private void OnEnable()
   {
       answered = false;
   }

   public void populateAnswer(int newId, int newIdQuiz, int newPoints, string newAnswer, Question_Handler handler)
   {
       id = newId;
       idQuizz = newIdQuiz;
       points = newPoints;
       answer = newAnswer;
       answerBody.text = answer;
       question_handler = handler;

   }

   public void sendAnswer()
   {
        if(!answered)
        {
            answered = true;
            StartCoroutine(answerFeedback());

        }
   }

   public IEnumerator answerFeedback()
   {
        foreach(Transform T in transform.parent)
        {
            if(T != transform)
            {
                T.GetComponent<CanvasGroup>().alpha = 0;
            }
        }

        yield return new WaitForSeconds(2);

        question_handler.getAnswer(this);
        
   }
}
