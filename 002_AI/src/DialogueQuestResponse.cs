/*
 * Holds data shapes for progression server responses about NPC dialogue and quests, plus helpers
 * that turn them into display-ready objects. An NPC can yield a sequence by exact id or a random
 * anecdote sequence that is not repeated until all have been used.
 * DialogueSequence.GetSimpleSequence merges meta slides with English content slides into ordered
 * Slide objects. GetPlayerQuestsResponse links quests, quest definitions and goals by quest id and
 * builds SimpleQuest views. Goal titles come from goal definitions or, failing that, from metric
 * definitions held by ProgressionDataManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvviNex;

#region Get NPC Definitions
[ResponseProgression]
[ResponseGET]
[Serializable]
public class GetNpcDefinitionsResponse
{
    public NPC[] npcs;

    [Serializable]
    public class NPC
    {
        [SerializeField]
        public int id;

        [SerializeField]
        public DialogueContent content;

        [SerializeField]
        public DialogueMeta meta;

        /// <summary>
        /// Sequences already returned by GetRandomAnecdoteSequence in the current round, so picks
        /// do not repeat until every random sequence has been used.
        /// </summary>
        public List<DialogueMeta.Sequence> usedRandomSequences = new List<DialogueMeta.Sequence>();

        /// <summary>
        /// True when any sequence id contains "random" as a case-sensitive substring. A null meta
        /// or sequences array throws.
        /// </summary>
        public bool HasRandom()
        {
            foreach (var sequence in this.meta.sequences)
            {
                if (sequence.id.Contains("random"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every sequence whose id contains "random", clears the used list once all have
        /// been used, then redraws until it hits an unused one. Example: with three random
        /// sequences and two used, the loop can only stop on the third. The next call then sees 3
        /// of 3 used, clears, and draws freely. Callers should check HasRandom first: with none,
        /// Range(0, 0) yields 0 and indexing the empty list throws.
        /// </summary>
        public DialogueSequence GetRandomAnecdoteSequence()
        {
            List<DialogueMeta.Sequence> randomSequences = new List<DialogueMeta.Sequence>();
            DialogueMeta.Sequence selectedRandomSequence;

            foreach (var sequence in this.meta.sequences)
            {
                if (sequence.id.Contains("random"))
                {
                    randomSequences.Add(sequence);
                }
            }

            // Equal counts mean every random sequence has been used. This holds as long as the
            // used list only contains members of this same set.
            if(usedRandomSequences.Count == randomSequences.Count)
            {
                usedRandomSequences.Clear();
            }

            do
            {
                selectedRandomSequence = randomSequences[UnityEngine.Random.Range(0, randomSequences.Count)];
            } while (usedRandomSequences.Contains(selectedRandomSequence));

            usedRandomSequences.Add(selectedRandomSequence);

            return DialogueSequence.GetSimpleSequence(selectedRandomSequence, this.meta, this.content);
        }

        /// <summary>
        /// Matches the id exactly and returns null when no sequence has it.
        /// </summary>
        public DialogueSequence GetSimpleSequenceOfId(string value)
        {
            var sequence = Array.Find(this.meta.sequences, p => p.id == value);
            if (sequence == null)
            {
                return null;
            }
            return DialogueSequence.GetSimpleSequence(sequence, this.meta, this.content);
        }
    }
}


public class DialogueSequence
{
    /// <summary>
    /// Player state id recorded by SetComplete. Null means finishing the sequence records nothing.
    /// </summary>
    public int? completes;

    public string id;

    public Indicator indicator;

    public class Indicator
    {
        public string text;

        public string icon;

        public string type;
    }

    public class Slide
    {
        internal string text;

        internal string icon;

        internal string action;

        internal string trigger;

        internal int bubbleOffsetVertical;

        public Slide() { }

        /// <summary>
        /// Icon, action, trigger and vertical offset come from the meta slide; only the text comes
        /// from the content slide.
        /// </summary>
        public Slide(DialogueMeta.Sequence.Slide metaSlide, DialogueContent.Language.Slide contentSlide)
        {
            this.text = contentSlide.text;
            this.icon = metaSlide.icon;
            this.action = metaSlide.action;
            this.trigger = metaSlide.trigger;
            this.bubbleOffsetVertical = metaSlide.bubble_offset_vertical;
        }
    }

    public Slide[] slides = new Slide[0];

    /// <summary>
    /// Returns null for a null metaSequence. Indicator text comes from the sequence itself, while
    /// icon and type come from the meta's indicator lookup and stay null when none is found.
    /// </summary>
    public static DialogueSequence GetSimpleSequence(
        DialogueMeta.Sequence metaSequence,
        DialogueMeta dialogueMeta,
        DialogueContent dialogueContent)
    {
        if (metaSequence == null)
        {
            return null;
        }

        var sequence = new DialogueSequence();
        var metaIndicator = dialogueMeta.GetIndicatorById(metaSequence);

        sequence.indicator = new Indicator();
        sequence.indicator.text = metaSequence.indicator_text;
        if (metaIndicator != null)
        {
            sequence.indicator.icon = metaIndicator.icon;
            sequence.indicator.type = metaIndicator.type;
        }
        sequence.completes = metaSequence.completes;
        sequence.id = metaSequence.id;

        // Slides are placed by their 1-based order. An order of 1 goes to index 0, and an order
        // outside the slide count is skipped.
        sequence.slides = new Slide[metaSequence.slides.Length];
        foreach (var metaSlide in metaSequence.slides)
        {
            // Text always comes from the English content, matched by slide id. If no content slide
            // matches, Array.Find returns null and the slide is skipped.
            var contentSlide = Array.Find(dialogueContent.en.slides, p => p.id == metaSlide.slide);
            int slideIndex = metaSlide.order - 1;
            if (contentSlide == null || slideIndex < 0 || slideIndex >= sequence.slides.Length)
            {
                continue;
            }
            sequence.slides[slideIndex] = new Slide(metaSlide, contentSlide);
        }

        // Compacts the array and logs each gap. Example: meta slides with orders 1, 2, 2 fill
        // indices 0 and 1, because the second order-2 slide overwrites the first. Index 2 stays
        // null and is logged, and the result holds two slides.
        List<Slide> slidesRegenerated = new List<Slide>();
        for (int i = 0; i < sequence.slides.Length; i++)
        {
            if (sequence.slides[i] != null)
            {
                slidesRegenerated.Add(sequence.slides[i]);
            }
            else
            {
                UnityEngine.Debug.LogError("ATTENTION: Missing slide in sequence! Probably have bad order data for sequence <" + sequence.id + "> !!");
            }
        }
        sequence.slides = slidesRegenerated.ToArray();


        return sequence;
    }

    /// <summary>
    /// Records completion through LoginManager.AddPlayerState only when completes is set.
    /// </summary>
    public void SetComplete()
    {
        if (completes != null)
        {
            LoginManager.AddPlayerState((int)completes);
        }
    }
}
#endregion Get NPC Definitions

#region Get Quests

[ResponseProgression]
[ResponseGET]
public class GetPlayerQuestsResponse
{
    public GoalDefinition[] goal_definitions;
    public Goal[] goals;
    public QuestDefinition[] quest_definitions;
    public Quest[] quests;


    /// <summary>
    /// True when any quest has a non-empty started_at.
    /// </summary>
    internal bool HasAnyStarted()
    {
        foreach (var quest in quests)
        {
            var qd = GetQuestDefinitionByQuest(quest);
            if (!quest.started_at.IsNullOrEmpty())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when some directed quest has not started, unless its metric name contains
    /// "gadgetpurchased" (case-insensitive) and no gadget is unowned. Every quest needs a matching
    /// definition and every directed one a metric definition, since both are dereferenced without
    /// checks.
    /// </summary>
    internal bool HasStartableDirected()
    {
        foreach (var quest in quests)
        {
            var qd = GetQuestDefinitionByQuest(quest);
            if (qd.kind == "directed" && quest.started_at.IsNullOrEmpty())
            {
                // Special check for GadgetPurchase conditions
                var metricDef = ProgressionDataManager.GetMetricDefinitionByQuest(qd.id);
                if (!metricDef.name.ToLower().Contains("gadgetpurchased") || InventoryManager.AreAnyGadgetsUnowned)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Builds one SimpleQuest per quest, in the order of quests.
    /// </summary>
    internal SimpleQuest[] GetSimpleQuests()
    {
        var simpleQuests = new List<SimpleQuest>();
        foreach (var quest in this.quests)
        {
            simpleQuests.Add(this.GetSimpleQuest(quest));
        }
        return simpleQuests.ToArray();
    }

    /// <summary>
    /// Walks definitions in array order and returns the first directed definition that has a
    /// matching quest, whatever its started or completed state. Returns null if none matches.
    /// </summary>
    internal SimpleQuest GetDirectSimpleQuest()
    {
        foreach (var questDefinition in this.quest_definitions)
        {
            if (questDefinition.kind == "directed")
            {
                foreach (var quest in this.quests)
                {
                    if (quest.quest == questDefinition.id)
                    {
                        return this.GetSimpleQuest(quest);
                    }
                }
            }
        }
        return null;
    }

    internal class SimpleQuest
    {
        internal int id;

        internal int slot;

        internal string title;

        internal bool isComplete;

        internal bool isClaimed;

        internal bool isStarted;

        internal bool isDirected;

        public int[] rewards;

        public int[] ad_rewards;

        internal DialogueSequence dialogueSequence;

        internal List<Goal> goals = new List<Goal>();

        internal class Goal
        {
            internal string title;

            internal int goal;
            internal int progress;
        }
    }

    /// <summary>
    /// Requires a matching definition with non-null content. The dialogue uses only the first meta
    /// sequence. The flags test for null, so an empty started_at string counts as started here,
    /// unlike in HasAnyStarted, which uses IsNullOrEmpty.
    /// </summary>
    internal SimpleQuest GetSimpleQuest(Quest quest)
    {
        var simpleQuest = new SimpleQuest();

        var questDefinition = this.GetQuestDefinitionByQuest(quest);
        if (questDefinition.meta != null && questDefinition.meta.sequences != null && questDefinition.meta.sequences.Length > 0)
        {
        simpleQuest.dialogueSequence = DialogueSequence.GetSimpleSequence(questDefinition.meta.sequences[0], questDefinition.meta, questDefinition.content);
        }

        simpleQuest.title = questDefinition.content.en != null ? questDefinition.content.en.title : string.Empty;
        simpleQuest.slot = quest.slot;
        simpleQuest.isClaimed = quest.claimed_at != null;
        simpleQuest.isStarted = quest.started_at != null;
        simpleQuest.isComplete = quest.completed_at != null;
        simpleQuest.isDirected = questDefinition.kind == "directed";
        simpleQuest.ad_rewards = questDefinition.ad_rewards;
        simpleQuest.rewards = questDefinition.rewards;
        simpleQuest.id = quest.quest;

        // Goals are matched by quest id. A title falls back from the goal definition to the metric
        // definition and stays null if neither has an English title.
        foreach (var g in this.goals)
        {
            if (g.quest == quest.quest)
            {
                var goal = new SimpleQuest.Goal();

                var goalDefinition = this.GetGoalDefinitionByGoal(g);

                if (goalDefinition != null && goalDefinition.content.en != null && goalDefinition.content.en.title != null)
                {
                    goal.title = goalDefinition.content.en.title;
                }
                else
                {
                    var metricDefinition = ProgressionDataManager.GetMetricDefinitionById(g.metric);
                    if (metricDefinition != null && metricDefinition.content.en != null && metricDefinition.content.en.title != null)
                    {
                        goal.title = metricDefinition.content.en.title;
                    }
                }

                goal.goal = g.goal;
                goal.progress = g.progress;

                simpleQuest.goals.Add(goal);
            }
        }

        return simpleQuest;
    }

    /// <summary>
    /// Goal definitions are keyed by the pair of quest and metric. Returns null when no pair
    /// matches.
    /// </summary>
    internal GoalDefinition GetGoalDefinitionByGoal(Goal goal)
    {
        foreach (var gd in this.goal_definitions)
        {
            if (gd.quest == goal.quest && gd.metric == goal.metric)
            {
                return gd;
            }
        }
        return null;
    }

    internal QuestDefinition GetQuestDefinitionByQuest(Quest quest)
    {
        foreach (var qd in this.quest_definitions)
        {
            if (qd.id == quest.quest)
            {
                return qd;
            }
        }
        return null;
    }

    internal QuestDefinition GetQuestDefinitionById(int _id)
    {
        foreach (var qd in this.quest_definitions)
        {
            if (qd.id == _id)
            {
                return qd;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the target of the first goal, across all quests, whose metric definition has exactly
    /// this name, or null if none does. Each goal's metric must resolve, since its definition is
    /// dereferenced without a check.
    /// </summary>
    internal int? GetMetricGoal(string metricName)
    {
        foreach (var goal in this.goals)
        {
            var metricDefinition = ProgressionDataManager.GetMetricDefinitionById(goal.metric);
            if (metricDefinition.name == metricName)
            {
                return goal.goal;
            }
        }
        return null;
    }

    public class GoalDefinition
    {
        public int quest;

        public int metric;

        public ContentResponse content;

        public Meta meta;

        public class Meta
        {
        }
    }

    public class Goal
    {
        public int quest;

        public int metric;

        public int goal;

        public int progress;
    }

    public class QuestDefinition
    {
        public int id;

        public string kind;

        public DialogueContent content;

        public DialogueMeta meta;

        public int[] rewards;

        public int[] ad_rewards;

    }

    /// <summary>
    /// Timestamps are kept as strings. GetSimpleQuest treats null as a step not yet reached.
    /// </summary>
    public class Quest
    {
        public int ugid;

        public int slot;

        public string created_at;

        public string started_at;

        public string completed_at;

        public string claimed_at;

        public int quest;
    }
}

#endregion

[ResponseProgression]
public class PostClaimQuest
{
    // Empty
}

[ResponseProgression]
public class PostDismissQuest
{
    public int dismissals;
}

[ResponseProgression]
public class PostStartQuest
{
    // Empty
}
