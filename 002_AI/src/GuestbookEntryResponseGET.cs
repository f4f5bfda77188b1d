/*
 * GET variant of the single guestbook entry reply, reusing GuestbookEntryRecord.
 */
using System;

[Serializable]
[ResponseGET]
[ResponseInventory]
public class GuestbookEntryResponseGET
{
    public GuestbookEntryResponse.GuestbookEntryRecord entry;
}
