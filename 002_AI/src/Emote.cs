/// <summary>
/// Emote and sticker identifiers, numbered from happy at 0 to none at 30, so a default Emote is
/// happy, not none.
/// </summary>
public enum Emote
{
	happy,
	sad,
	heart,
	happyTongue,
	bee,
	bear,
	thumbsup,
	wave,
	sprinkles,
	donut,
	angry,
	balloon,
	bowling,
	confused,
	eyebrowRaised,
	heartEyes,
	musicNote,
	neutral,
	partyPopper,
	sleepy,
	smileyRoseyCheeks,
	sunglassesCool,
	tearsOfJoy,
	weary,
	wink,
	thumbsup2,
	goEmote,
	goSticker,
	dance,
	getInSticker,
	none
}
