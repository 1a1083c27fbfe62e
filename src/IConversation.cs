/*
 * One conversation's state for the UI: current dialog lines, the items, topics and links offered
 * as choices, and three calls that advance it until conversationIsDone.
 */
using System.Collections.Generic;
using GameResources.Items;
using Game.Conversation;

public interface IConversation
{
    string playerDialog { get; }
    string characterDialog { get; }
    string subHeading { get; }
    bool talkingToFogg { get; }

    void UseItemInConversation(IItem itemName);
    void ContinueWithTopic(ConversationTopic playersLink);
    void ContinueWithLink(ConverseLink playersLink);

    IList<IItem> itemButtonsForUI { get; }
    IList<ConversationTopic> topicsForUI { get; }
    IList<ConverseLink> linksForUI { get; }
    string goodbyeForUI { get; }
    bool conversationIsDone { get; }
}
