/*
 * Identifies messages; None is 0, and the tutorial messages are numbered upward from 1 in
 * declaration order.
 */
using UnityEngine;

public enum MessageId
{
    None = 0,
    Tutorial1,
    Tutorial2,
    TutorialMoonPearl,
    TutorialMastery,
    TutorialLocked,
    TutorialEntangled,
    TutorialSleeping,
    TutorialSticky,
    TutorialCaterpillar,
    TutorialHypno,
    TutorialFlip
}
