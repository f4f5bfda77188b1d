/*
 * Builds WWWForm bodies for creating or updating an account and turns server error codes into
 * user-facing messages. Each form always carries legal set to "on", and it adds the ticket field
 * only when the hex ticket is not null or empty. Error text comes from a fixed three-level table
 * keyed by category, then field, then error code. ParseErrorMessages walks a server error
 * dictionary of the same shape through that table.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ServiceUtils
{
	public const string authUserEmail = "email";
	public const string authUserFirstName = "fname";
	public const string authUserLastName = "lname";
	public const string authUserDisplayName = "name";
	public const string authUserPassword = "pass";
	public const string authUserPasswordConfirm = "pass_conf";
	public const string authUserSubscribe = "subscribe";
	public const string authUserLegal = "legal";
	public const string authUserTicket = "ticket";

	/// <summary>
	/// Lookup path: category, then field, then error code, then message. ParseErrorMessages relies
	/// on this nesting, so a new message must sit at all three levels.
	/// </summary>
	public static Dictionary<string, Dictionary<string, Dictionary<string, string>>> formErrorMessages =
		new Dictionary<string, Dictionary<string, Dictionary<string, string>>>() {
			{"query", new Dictionary<string, Dictionary<string, string>>() {
				{"signature", new Dictionary<string, string>() {
					{"MISSING", "We've encountered a query error. ID: qusi01"}
				}},
				{"service", new Dictionary<string, string>() {
					{"UNSUPPORTED", "We've encountered a query error. ID: quse01"}
				}}
			}},
			{"form", new Dictionary<string, Dictionary<string, string>>() {
				{ authUserEmail, new Dictionary<string, string>() {
					{"MISSING", "Enter valid email"},
					{"INVALID", "Enter valid email"}
				}},
				{ authUserPassword, new Dictionary<string, string>() {
					{"MISSING", "Password is required"}
				}}
			}},
			{ "steam", new Dictionary<string, Dictionary<string, string>>() {
				{ authUserTicket, new Dictionary<string, string>() {
					{"MISSING", "We've encountered an authentication error. ID: stti01"},
					{"UNAUTHORIZED", "We've encountered an authentication error. ID: stti02"},
					{"INVALID", "We've encountered an authentication error. ID: stti03"},
					{"INVENTORY", "We've encountered an authentication error. ID: stti04"}
				}}}
			},
			{"server", new Dictionary<string, Dictionary<string, string>>() {
				{"internal", new Dictionary<string, string>() {
					{"ERROR", "We've encountered a server error."}
				}}
			}},
			{"auth", new Dictionary<string, Dictionary<string, string>>() {
				{ "creds", new Dictionary<string, string>() {
					{"INVALID", "Invalid credentials. Check the email and password to make sure they're correct."},
					{"UNAUTHORIZED", "This account has been flagged. Please contact us at <b>support@studio.example</b> for further information."}
				}}
			}}
		};

	/// <summary>
	/// This overload sends no email or subscribe field, only the display name, the legal flag and
	/// the optional ticket.
	/// </summary>
	public static WWWForm BuildAuthCreateUserForm(string displayName, string steamTicketAsHex) {
		WWWForm form = new WWWForm();
		form.AddField(ServiceUtils.authUserDisplayName, displayName);
		form.AddField(ServiceUtils.authUserLegal, "on");
		if(!EvviNex.CollectionEx.IsNullOrEmpty(steamTicketAsHex)) {
			form.AddField(ServiceUtils.authUserTicket, steamTicketAsHex);
		}
		return form;
	}

	public static WWWForm BuildAuthCreateUserForm(string displayName, string email, bool subscribe, string steamTicketAsHex) {
		Debug.Log("Display name: " + displayName);
	    WWWForm form = new WWWForm();
	    form.AddField(ServiceUtils.authUserDisplayName, displayName);
		form.AddField(ServiceUtils.authUserEmail, email);
		// bool.ToString() sends "True" or "False".
		form.AddField(ServiceUtils.authUserSubscribe, subscribe.ToString());
		form.AddField(ServiceUtils.authUserLegal, "on");
		if(!EvviNex.CollectionEx.IsNullOrEmpty(steamTicketAsHex)) {
			form.AddField(ServiceUtils.authUserTicket, steamTicketAsHex);
		}
		return form;
	}

	/// <summary>
	/// Unlike the create forms, this carries no display name.
	/// </summary>
	public static WWWForm BuildAuthUpdateUserForm(string email, bool subscribe, string steamTicketAsHex) {
		WWWForm form = new WWWForm();
		form.AddField(ServiceUtils.authUserEmail, email);
		form.AddField(ServiceUtils.authUserSubscribe, subscribe.ToString());
		form.AddField(ServiceUtils.authUserLegal, "on");
		if(!EvviNex.CollectionEx.IsNullOrEmpty(steamTicketAsHex)) {
			form.AddField(ServiceUtils.authUserTicket, steamTicketAsHex);
		}
		return form;
	}

	/// <summary>
	/// The input mirrors the table, except that each field holds an array of codes. Any category,
	/// field or code missing from the table is logged and skipped, so an empty input or all-unknown
	/// codes yields an empty list. For example, form, then email, then ["MISSING", "X"] yields
	/// ["Enter valid email"] and logs X. Messages follow the input's enumeration order.
	/// </summary>
	public static List<string> ParseErrorMessages(Dictionary<string, Dictionary<string, string[]>> errors) {
		List<string> errorList = new List<string>();

		foreach(KeyValuePair<string, Dictionary<string, string[]>> step in errors) {
			if(!ServiceUtils.formErrorMessages.ContainsKey(step.Key)) {
				Debug.Log("Unhandled error: " + step.Key);
				continue;
			}
			foreach(KeyValuePair<string, string[]> feild in step.Value) {
				if(!ServiceUtils.formErrorMessages[step.Key].ContainsKey(feild.Key)) {
					Debug.Log("Unhandled error: " + step.Key + "::" + feild.Key);
				} else {
					foreach(string err in feild.Value) {
						if(!ServiceUtils.formErrorMessages[step.Key][feild.Key].ContainsKey(err)) {
							Debug.Log("Unhandled error: " + step.Key + "::" + feild.Key + "::" + err);
						} else {
							errorList.Add(ServiceUtils.formErrorMessages[step.Key][feild.Key][err]);
						}
					}
				}

			}

		}
		return errorList;
	}
}
