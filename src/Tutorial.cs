/*
 * Holds the player's pending tutorial entries as loaded by SetupTutorial and answers which chapter
 * applies. GetCurrentChapter looks only at the first entry and returns its chapter when the
 * player's level has reached it. HaveTutorial tells whether a chapter is still listed.
 * GetTutorialData returns a default struct when no chapter matches.
 */
using System;
using UnityEngine;

public class Tutorial 
{
    private TutorialData[] tutorialDatas;

    public void SetupTutorial(TutorialData[] datas)
    {
        tutorialDatas = datas;
    }

    public string GetCurrentChapter()
    {
        if(tutorialDatas == null || tutorialDatas.Length == 0)
        {
            return string.Empty;
        }

        if(tutorialDatas[0].Level <= GameMain.Instance.Player.Level)
        {
            return tutorialDatas[0].TutorialChapter;
        }

        return string.Empty;
    }

    public bool HaveTutorial(TutorialChapter chapter)
    {
        if(tutorialDatas == null || tutorialDatas.Length == 0)
        {
            return false;
        }
        
        for(int i = 0; i < tutorialDatas.Length; i++)
        {
            // The enum name is compared with the stored chapter string, so the two spellings must
            // match exactly.
            if(tutorialDatas[i].TutorialChapter == chapter.ToString())
            {
                return true;
            }
        }

        return false;
    }

    public TutorialData[] GetTutorialArray()
    {
        return tutorialDatas;
    }

    public TutorialData GetTutorialData(string chapter)
    {
        if(string.IsNullOrEmpty(chapter))
        {
            // A default TutorialData has Level 0, Step 0 and a null chapter.
            return new TutorialData();
        }
        for(int i = 0; i < tutorialDatas.Length; i++)
        {
            if(tutorialDatas[i].TutorialChapter == chapter)
            {
                return tutorialDatas[i];
            }
        }

        return new TutorialData();
    }
}
[Serializable]
public struct TutorialData
{
    public int Level;
    public string TutorialChapter;
    public int Step;
    public TutorialData(int level, string chapter, int step)
    {
        this.Level = level;
        this.TutorialChapter = chapter;
        this.Step = step;
    }    
}
