/*
 * Turns an incoming chat webhook payload into a new lead row and then notifies staff about it, all
 * inside one serializable database transaction. WebHooks reads the chat page URL and the user
 * attributes to work out the lead's city, brand, category, language and source. It saves the lead
 * once to get its Id, which the view link, the notification texts and the lead interaction all
 * use. Client leads e-mail staff of the matched office and the office's group address; office
 * leads e-mail brand staff, a second staff list and a fixed address. Notifications and the
 * interaction are saved last and then committed, and any exception rolls everything back and
 * returns status 500.
 */
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Briletro.Repo.ViewModels.WebAPIModels.WebhooksModel;
using Briletro.Repo.HelperModels.EmailHelper;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.Design;
using System.Globalization;
using System.Net;
using System.Text;

namespace Briletro.Repo.WebRepositories
{
	public partial class WebRepository : IWebRepository
	{
		/// <summary>
		/// Returns one of three results: status 200 with FailureStatus false after a lead is
		/// stored, status 500 with the exception text on any failure, or a new response left at its
		/// defaults when objModel or its data is null.
		/// </summary>
		public async Task<UserChatResponseViewModel> WebHooks(UserChatResponseViewModel objModel)
		{
			// Serializable isolation covers both SaveChangesAsync calls and every read between
			// them, so the lead, its notifications and its interaction are committed together or
			// not at all. When data is null no commit happens, and disposing the transaction
			// through using ends it with nothing written.
			using var transaction = await dbcon.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable);
			try
			{
				UserChatResponseViewModel rtnMsg = new UserChatResponseViewModel();
				if (objModel?.data != null)
				{
					var cityMap = new Dictionary<string, string>
					{
						{ "caldetia","CALDETIA" },
						{ "registerindelaware","Register In Delaware" },
						{ "veltador","VeltaDor Corporate" },
						{ "kissimmee","Veltador Kissimmee" },
						{ "millenia","VeltaDor Millenia" },
						{ "weston","VeltaDor Weston" },
						{ "kendall","VeltaDor Kendall" },
						{ "lakemary","VeltaDor Lake Mary" },
						{ "hallandale","VeltaDor Hallandale" },
						{ "nmb","VeltaDor North Miami Beach" },
						{ "doral","VeltaDor Doral" },
						{ "coralsprings","VeltaDor Coral Springs" },
						{ "luxxaccounting","Partner Office East" },
						{ "bookkeepersmiami","BOOKKEEPERS MIAMI" },
						{ "contadormiami","Contador Miami" },
						{ "tnc","VeltaDor Town N Country" },
						{ "velvarex","Velvarex Tax Services LLC" },
						{ "contadororlando","Contador Orlando" },
						{ "miamibeach","Veltador Miami Beach" },
						{ "pembrokepines","VeltaDor Pembroke Pines" },
						{ "dallas","Veltador Dallas" },
						{ "venturabusinesssolutions", "Ventura Buisness Solutions"},
						{ "fortlauderdale","VeltaDor Fort Lauderdale" },

					};

					// Keys are the first path segment of the URL, and the empty key covers a URL
					// with no segment. Segments are not lowercased and the lookup is
					// case-sensitive, so "/ES-es/" finds nothing and falls back to code "1".
					var languageMap = new Dictionary<string, (string code, string name)>
					{
						{ "", ("1", "English") },
						{ "es", ("2", "Spanish") },
						{ "pt", ("3", "Portuguese") },
						{ "es-es", ("2", "Spanish") },
						{ "en-us", ("1", "English") },
						{ "pt-br", ("3", "Portuguese") }
					};

					// A null or relative last_url makes the Uri constructor throw, which ends in
					// the catch block with status 500 and nothing saved.
					var uri = new Uri(objModel.data.last_url);
					bool isOfficeLeadApply = false;
					string rawHost = uri.Host.ToLower();
					string rawPath = uri.AbsolutePath.ToLower();
					string rawQuery = uri.Query.ToLower();
					string rawFragment = uri.Fragment.ToLower();
					// "office" anywhere in the lowercased host, path, query or fragment marks the
					// chat as an office inquiry. In all three brand branches below this blocks
					// category 16 and the "franchise" LeadFor.
					if (rawHost.Contains("office") || rawPath.Contains("office") || rawQuery.Contains("office") || rawFragment.Contains("office"))
					{
						isOfficeLeadApply = true;
					}
					var host = uri.Host;
					if (host.StartsWith("www."))
						host = host[4..];

					var domain = host.Split('.')[0].ToLower();
					// Segments of "/es/contact" are "/", "es/" and "contact", so lang is "es". A
					// bare "/" path has only one segment and gives lang "".
					var lang = uri.Segments.Length > 1 ? uri.Segments[1].Trim('/') : "";

					string phone = string.Empty;
					string fullName = string.Empty;
					string email = string.Empty;

					// Attributes match by exact, case-sensitive name. When a name appears more
					// than once the last value wins, and a missing attribute leaves its empty
					// default.
					if (objModel.data.user_attributes?.Count > 0)
					{
						foreach (var attribute in objModel.data.user_attributes)
						{
							if (attribute.name == "Phone Number")
							{
								phone = attribute.value;
							}
							if (attribute.name == "Name")
							{
								fullName = attribute.value;
							}
							if (attribute.name == "Email")
							{
								email = attribute.value;
							}
						}
					}
					var newLead = new LeadManagement();
					newLead.LeadFromChat = 1;
					newLead.City = cityMap.ContainsKey(domain) ? cityMap[domain] : "Unknown";
					// City picks BrandId 3, 2 or 1. In each branch, category 16 with LeadFor
					// "franchise" is set only when the branch's city test passes and the URL had
					// no "office". Otherwise category is 0 and LeadFor is not set here, which
					// later makes the lead Type 1.
					if (newLead.City == "CALDETIA" || newLead.City == "Partner Office East")
					{
						newLead.BrandId = 3;
						if (newLead.City.Contains("CALDETIA") && !isOfficeLeadApply)
						{
							newLead.CategoryId = 16;
							newLead.LeadFor = "franchise";
						}
						else
						{
							newLead.CategoryId = 0;
						}
					}
					else if (newLead.City == "REDL" || newLead.City == "BOOKKEEPERS MIAMI" || newLead.City == "Contador Orlando" || newLead.City == "Contador Miami")
					{
						newLead.BrandId = 2;
						if ((newLead.City.Contains("Contador Miami") || newLead.City.Contains("CONTADOR")) && !isOfficeLeadApply)
						{
							newLead.CategoryId = 16;
							newLead.LeadFor = "franchise";
						}
						else
						{
							newLead.CategoryId = 0;
						}
					}
					else
					{
						// Every City not matched above, including "Unknown" from an unmapped
						// domain, lands here with BrandId 1.
						newLead.BrandId = 1;
						if (newLead.City.Contains("VELTADOR") && !isOfficeLeadApply)
						{
							newLead.CategoryId = 16;
							newLead.LeadFor = "franchise";
						}
						else
						{
							newLead.CategoryId = 0;
						}
					}

					newLead.ServiceId = 0;
					newLead.TypeOfContact = 0;
					// Example: "  Jo  Ann Lee " splits on spaces with empty entries dropped into
					// "Jo", "Ann" and "Lee", giving FirstName "Jo" and LastName "Ann Lee". A
					// single word leaves LastName empty.
					if (!string.IsNullOrEmpty(fullName))
					{
						var nameParts = fullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
						newLead.FirstName = nameParts.Length > 0 ? nameParts[0] : string.Empty;
						newLead.LastName = nameParts.Length > 1 ? string.Join(' ', nameParts.Skip(1)) : string.Empty;
					}
					else
					{
						newLead.FirstName = string.Empty;
						newLead.LastName = string.Empty;
					}

					// LeadName keeps the full name as received, neither split nor trimmed.
					newLead.LeadName = fullName;
					newLead.CompanyName = string.Empty;
					newLead.Website = objModel.data.last_url ?? string.Empty;
					newLead.Address = string.Empty;
					newLead.CityName = string.Empty;
					newLead.State = 0;
					newLead.Country = string.Empty;
					newLead.Zip = string.Empty;
					// Any lang value not in the map gets code "1" and "English", the same as the
					// empty key.
					newLead.Language = languageMap.ContainsKey(lang) ? languageMap[lang].code : "1";
					newLead.LanguageName = languageMap.ContainsKey(lang) ? languageMap[lang].name : "English";
					newLead.Phone1 = phone;
					newLead.Phone2 = string.Empty;
					// The top-level email field wins over the "Email" attribute, which is used
					// only when data.email is null.
					newLead.Email = objModel.data.email ?? email;
					newLead.EventId = 0;
					newLead.LeadSource = 1;

					// The checks run top to bottom, ignore case, and stop at the first match. A
					// URL with both "google" and "gclid" gets 17 because gclid is tested first.
					// One with "new-franchise" gets 1 before the broader "franchise" test can give
					// 17. A URL matching nothing keeps 1.
					string lastUrl = objModel.data.last_url;
					if (string.IsNullOrWhiteSpace(lastUrl))
					{
						newLead.LeadSource = 1;
					}
					else if (lastUrl.Contains("gclid", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 17;
					}
					else if (lastUrl.Contains("GoogleAds", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 17;
					}
					else if (lastUrl.Contains("google", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 1;
					}
					else if (lastUrl.Contains("facebook", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 23;
					}
					else if (lastUrl.Contains("instagram", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 22;
					}
					else if (lastUrl.Contains("fbclid", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 23;
					}
					else if (lastUrl.Contains("twitter", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 24;
					}
					else if (lastUrl.Contains("youtube", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 25;
					}
					else if (lastUrl.Contains("new-franchise", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 1;
					}
					else if (lastUrl.Contains("franchise", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 17;
					}
					else if (lastUrl.Contains("franchising", StringComparison.OrdinalIgnoreCase))
					{
						newLead.LeadSource = 17;
					}
					else
					{
						newLead.LeadSource = 1;
					}
					// Stores, as text, the Id of the office whose Name equals City exactly. With
					// no match FirstOrDefaultAsync gives 0, stored as "0", and later queries turn
					// it back into a number with Convert.ToInt32.
					newLead.Office = (await dbcon.Offices.Where(_ => _.Name == newLead.City).Select(_ => _.Id).FirstOrDefaultAsync()).ToString();
					newLead.LeadStaff = 0;
					newLead.LeadAgent = String.Empty;
					newLead.LeadSourceDetail = "Chat";
					newLead.SourceInfo = "Chat";
					// Stored dates use UTC, while the dates printed in the e-mails below use local
					// server time.
					newLead.DateOfFirstContact = DateOnly.FromDateTime(DateTime.UtcNow);
					newLead.StaffRequestedBy = 0;
					newLead.Status = 0;
					newLead.SubmissionDate = DateTime.UtcNow;
					// Date columns not yet in use are filled with year 1, month 1, day 1 rather
					// than left empty.
					newLead.ActiveDate = new(1, 1, 1);
					newLead.InactiveDate = new(1, 1, 1);
					newLead.CompleteDate = new(1, 1, 1);
					newLead.Day0MailDate = new(1, 1, 1);
					newLead.Day3MailDate = new(1, 1, 1);
					newLead.Day6MailDate = new(1, 1, 1);
					newLead.ClientReference = String.Empty;
					newLead.ClientId = 0;
					newLead.Message = string.Empty;
					newLead.ChatId = String.Empty;
					newLead.AssignStaffId = 0;
					newLead.CovertOfficeId = 0;
					newLead.SalesAgentId = 0;
					// Type 3 marks franchise leads and 1 marks all others. The client-lead
					// notification block below runs for Type 1.
					newLead.Type = newLead.LeadFor == "franchise" ? 3 : 1;
					dbcon.LeadManagements.Add(newLead);
					// This first save gives newLead its Id, which the view link, the notification
					// texts and the lead interaction below all need. The row stays uncommitted
					// until CommitAsync.
					await dbcon.SaveChangesAsync();

					List<int> notifyToStaff = new List<int>();
					// Only an active brand (Status true) is loaded. Its Name fills the e-mail
					// table, and its Logo is used in the office-lead e-mails.
					var brandObj = await dbcon.Brands.FirstOrDefaultAsync(_ => _.Id == newLead.BrandId && _.Status == true);
					// isOfcLead follows LeadFor, so it is true exactly when Type is 3.
					bool isOfcLead = newLead.LeadFor == "franchise";
					string leadType = isOfcLead ? "Office Lead" : "Client Lead";

					// These values fill the e-mail table. email and phone come from the chat
					// attributes, not from newLead.Email, so a top-level data.email does not
					// appear here. URL holds the Uri object and becomes text through ToString when
					// rendered.
					var dataFields = new Dictionary<string, object>
					{
						["lead_name"] = fullName,
						["brand_name"] = brandObj.Name,
						["lead_source"] = "Website",
						["source_details"] = "Chat",
						["email"] = email,
						["phone"] = phone,
						["URL"] = uri
					};
					// The path ends in "franchise" for office leads and "corporate" for client
					// leads, and it carries the Id from the first save.
					dataFields["link"] = $"https://portal.example/lead_management/home/view/{newLead.Id}/{(isOfcLead ? "franchise" : "corporate")}";
					// Client leads get an extra "Office ID" column. Its value is set only when the
					// office is found; otherwise that cell shows "N/A".
					var displayFields = !isOfcLead
						? new Dictionary<string, string>
						{
							["lead_name"] = "Lead Name",
							["brand_name"] = "Brand",
							["office_id_name"] = "Office ID",
							["lead_source"] = "Lead Source",
							["source_details"] = "Source Details",
							["email"] = "Email",
							["phone"] = "Phone",
							["URL"] = "URL"
						}
						: new Dictionary<string, string>
						{
							["lead_name"] = "Lead Name",
							["brand_name"] = "Brand",
							["lead_source"] = "Lead Source",
							["source_details"] = "Source Details",
							["email"] = "Email",
							["phone"] = "Phone",
							["URL"] = "URL"
						};
					// Collects one in-app notification per recipient id from whichever block runs.
					// They are added to the context and saved only at the end.
					List<GeneralNotification> lstGeneralNotification = new List<GeneralNotification>();
					if (newLead.Type == 1)
					{
						// Recipients are the distinct active, non-deleted staff linked to the
						// lead's office, without staff types "4" and "5". With Office "0" this
						// finds no office staff, so only a web member row can fill the list.
						notifyToStaff = await dbcon.OfficeStaffs.Where(os => os.OfficeId == Convert.ToInt32(newLead.Office))
						.Join(dbcon.Staff.Where(s => s.Status == 1 && s.IsDelete == "n" && s.Type != "4" && s.Type != "5"), os => os.StaffId, s => s.Id, (os, s) => s.Id).Distinct().ToListAsync();
						var webMember = await dbcon.WebMembers.FirstOrDefaultAsync(wm => wm.OfficeId == Convert.ToInt32(newLead.Office));
						// A non-blank StaffIds list on the office's web member row replaces the
						// staff found above rather than adding to them. Example: "4, 7,9" gives 4,
						// 7 and 9. A repeated id gets two e-mails and two notifications, and a
						// non-numeric entry makes int.Parse throw, which rolls the whole lead
						// back.
						if (webMember != null && !string.IsNullOrWhiteSpace(webMember.StaffIds))
						{
							var staffIdStrings = webMember.StaffIds.Split(',');
							notifyToStaff = staffIdStrings.Select(id => int.Parse(id.Trim())).ToList();
						}
						// These sender and logo values are used when no office row is found below.
						string emailId = "info@brand-three.example";
						string senderName = "Caldetia";
						string logo = "100463_1705931517_100900_1705930923_110940_imgpsh_fullsize_anim.png";
						// Joins the office to its brand so the logo can fall back from the office
						// photo to the brand logo. An office whose BrandId has no Brands row is
						// treated as not found.
						var office = await dbcon.Offices.Join(dbcon.Brands, os => os.BrandId, b => b.Id, (os, b) => new { Office = os, Brand = b }).FirstOrDefaultAsync(os => os.Office.Id == Convert.ToInt32(newLead.Office));
						if (office != null)
						{
							if (!isOfcLead)
							{
								dataFields["office_id_name"] = office.Office.OfficeId;
							}
							// Logo order is the office Photo, then the brand Logo, then empty.
							logo = office.Office.Photo ?? office.Brand.Logo ?? "";
							// The sender address and name follow the office's brand. They keep the
							// Caldetia defaults when no office row is found.
							if (office.Office.BrandId == 1)
							{
								emailId=  "info@brand-one.example";
								senderName = "Veltador";
							}
							else if (office.Office.BrandId == 2)
							{
								emailId = "info@brand-two.example";
								senderName = "Contador";
							}
							else
							{
								emailId = "info@brand-three.example";
								senderName = "Caldetia";
							}
						}
						// Every id gets a GeneralNotification, even when its Staff row is missing
						// or its e-mail setting is "0"; only the e-mail depends on those.
						foreach (var i in notifyToStaff)
						{
							// The template is read from the EmailTemplate folder under the app
							// base directory for each recipient. A missing file throws and rolls
							// back the lead.
							var emailBody = await System.IO.File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "EmailTemplate", "new_email_template.html"));
							var staffData = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == i);
							if (staffData != null)
							{
								// Settings are looked up under the "Client Lead" section. With no
								// settings row the result is null, and null != "0" is true, so
								// such staff still get the e-mail; only an explicit "0" turns it
								// off.
								var staffNotification = await dbcon.BriletroNotificationSettings.FirstOrDefaultAsync(_ => _.StaffId == i && _.Section == "Client Lead");
								if (staffNotification?.EmailSettings != "0")
								{
									// Builds a one-row HTML table: a header cell per display field
									// plus "Details", then a value cell per field plus a cell
									// holding the "View" link.
									var tableContent = new StringBuilder();
									tableContent.AppendLine("<div class=\"section-block\">");
									tableContent.AppendLine("<table><thead><tr>");
									
									foreach (var pair in displayFields)
									{
										tableContent.AppendLine($"<th>{WebUtility.HtmlEncode(pair.Value)}</th>");
									}
									tableContent.AppendLine("<th>Details</th>");
									tableContent.AppendLine("</tr></thead><tbody><tr>");
									var idFields = new[] { "invoice_id", "unique_service_id", "project_id", "action_id" };
									foreach (var pair in displayFields)
									{
										var key = pair.Key;
										// A missing key or a null value shows "N/A". Values other
										// than email and URL are title-cased with the current
										// culture, so "mary smith" becomes "Mary Smith" while
										// all-uppercase words stay as they are. Every value is
										// HTML-encoded.
										var value = dataFields.ContainsKey(key) ? dataFields[key]?.ToString() ?? "N/A" : "N/A";
										string displayValue;
										if (idFields.Contains(key) && !string.IsNullOrWhiteSpace(value))
											displayValue = $"#{WebUtility.HtmlEncode(value)}";
										else if (key == "total_amount" && dataFields.ContainsKey("total_amount"))
											displayValue = $"${Convert.ToDecimal(dataFields["total_amount"]):N2}";
										else
											displayValue = WebUtility.HtmlEncode(key is "email" or "URL" ? value : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value));

										tableContent.AppendLine($"<td>{displayValue}</td>");
									}
									// The link is HTML-encoded before it goes into href.
									var viewLink = dataFields.ContainsKey("link") ? dataFields["link"]?.ToString() : null;
									if (!string.IsNullOrEmpty(viewLink))
									{
										tableContent.AppendLine($"<td><a href=\"{WebUtility.HtmlEncode(viewLink)}\" class=\"button\" target=\"_blank\">View</a></td>");
									}
									else
									{
										tableContent.AppendLine($"<td></td>");
									}
									tableContent.AppendLine("</tr></tbody></table></div>");
									// Each placeholder is replaced by plain string replacement,
									// and one missing from the template is simply skipped. The "/"
									// in "MM/dd/yyyy" is printed as the current culture's date
									// separator.
									emailBody = emailBody
										.Replace("{receiver_name}", staffData.FirstName + " " + staffData.LastName)
										.Replace("{section_name}", leadType)
										.Replace("{notification_message}", isOfcLead ? "A new office lead has been received." : "A new client lead has been received.")
										.Replace("{logo}", logo)
										.Replace("{current_date}", DateTime.Now.ToString("MM/dd/yyyy"))
										.Replace("{current_year}", DateTime.Now.Year.ToString())
										.Replace("{table_content}", tableContent.ToString());
									var objEmail = new Email();
									objEmail.FromEmail = emailId;
									objEmail.SenderName = senderName;
									// The staff member's User field serves as the recipient
									// address.
									objEmail.ToEmail = staffData.User;
									objEmail.ReceiverName = staffData.FirstName + " " + staffData.LastName;
									objEmail.Subject = "Notification: New Client Lead Received - " + fullName;
									objEmail.MsgBody = emailBody;
									// An exception from sending ends in the catch block and rolls
									// back the lead and everything written so far.
									await mailRepository.Execute(objEmail);
								}
							}
							GeneralNotification gNotification = new GeneralNotification();
							gNotification.NotificationText = $"CLIENT-LEAD(#{newLead.Id})";
							gNotification.Reference = "client_lead";
							gNotification.ReferenceId = newLead.Id;
							gNotification.Action = "insert";
							gNotification.TrackingStatus = string.Empty;
							gNotification.UserId = i;
							gNotification.AddedBy = 0;
							gNotification.AssignToUser = 0;
							lstGeneralNotification.Add(gNotification);
						}
						// The template is read before the WebGroupEmail check, so the file must
						// exist even when no group e-mail is sent.
						var templateBody = await System.IO.File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "EmailTemplate", "new_email_template.html"));
						var officeData = await dbcon.Offices.FirstOrDefaultAsync(_ => _.Id == Convert.ToInt32(newLead.Office));
						// The group e-mail is sent only when the office row exists and has a
						// WebGroupEmail. It goes to "All" and carries the same table as the staff
						// e-mails.
						if (officeData?.WebGroupEmail != null)
						{
							var tableContentHtml = new StringBuilder();
							tableContentHtml.AppendLine("<div class=\"section-block\">");
							tableContentHtml.AppendLine("<table><thead><tr>");
							foreach (var pair in displayFields)
							{
								tableContentHtml.AppendLine($"<th>{WebUtility.HtmlEncode(pair.Value)}</th>");
							}
							tableContentHtml.AppendLine("<th>Details</th>");
							tableContentHtml.AppendLine("</tr></thead><tbody><tr>");
							var idFieldsList = new[] { "invoice_id", "unique_service_id", "project_id", "action_id" };
							foreach (var pair in displayFields)
							{
								var key = pair.Key;
								var value = dataFields.ContainsKey(key) ? dataFields[key]?.ToString() ?? "N/A" : "N/A";

								string displayValue;
								if (idFieldsList.Contains(key) && !string.IsNullOrWhiteSpace(value))
									displayValue = $"#{WebUtility.HtmlEncode(value)}";
								else if (key == "total_amount" && dataFields.ContainsKey("total_amount"))
									displayValue = $"${Convert.ToDecimal(dataFields["total_amount"]):N2}";
								else
									displayValue = WebUtility.HtmlEncode(key is "email" or "URL" ? value : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value));

								tableContentHtml.AppendLine($"<td>{displayValue}</td>");
							}
							var viewLinkAdmin = dataFields.ContainsKey("link") ? dataFields["link"]?.ToString() : null;
							if (!string.IsNullOrEmpty(viewLinkAdmin))
							{
								tableContentHtml.AppendLine($"<td><a href=\"{WebUtility.HtmlEncode(viewLinkAdmin)}\" class=\"button\" target=\"_blank\">View</a></td>");
							}
							else
							{
								tableContentHtml.AppendLine("<td></td>");
							}
							tableContentHtml.AppendLine("</tr></tbody></table></div>");
							var emailBodyAdmin = templateBody
								.Replace("{receiver_name}", "All")
								.Replace("{section_name}", leadType)
								.Replace("{notification_message}", isOfcLead ? "A new office lead has been received." : "A new client lead has been received.")
								.Replace("{logo}", logo)
								.Replace("{current_date}", DateTime.Now.ToString("MM/dd/yyyy"))
								.Replace("{current_year}", DateTime.Now.Year.ToString())
								.Replace("{table_content}", tableContentHtml.ToString());
							var objEmailAdmin = new Email();
							objEmailAdmin.FromEmail = emailId;
							objEmailAdmin.SenderName = senderName;
							objEmailAdmin.ToEmail = officeData?.WebGroupEmail;
							objEmailAdmin.ReceiverName = "All";
							objEmailAdmin.Subject = "Notification: New Client Lead Received - " + fullName;
							objEmailAdmin.MsgBody = emailBodyAdmin;
							await mailRepository.Execute(objEmailAdmin);
						}
					}
					// Type is 3 only when LeadFor is "franchise", so both tests hold together and
					// exactly one of the two notification blocks runs for a lead.
					if (newLead.Type == 3 && newLead.LeadFor == "franchise")
					{
						// Staff.BrandId is text, so the lead's numeric BrandId is turned into a
						// string before comparing. Role 5, types "4" and "5", and inactive or
						// deleted staff are left out.
						notifyToStaff = await dbcon.Staff
						.Where(_ => _.BrandId == newLead.BrandId.ToString() && _.Role != 5 && _.Type != "4" && _.Type != "5" && _.Status == 1 && _.IsDelete == "n")
						.Select(_ => _.Id).ToListAsync();
						// A second list drawn from all brands: active, non-deleted staff with Role
						// 0 and Type "1".
						var staffIds = await dbcon.Staff.Where(_ => _.Role == 0 && _.Type == "1" && _.Status == 1 && _.IsDelete == "n").Select(_ => _.Id).ToListAsync();
						// The two lists are joined without duplicates. Someone in both gets one
						// e-mail and one notification.
						foreach (var i in notifyToStaff.Union(staffIds).ToList())
						{
							var emailBody = await System.IO.File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "EmailTemplate", "new_email_template.html"));
							var staffData = await dbcon.Staff.FirstOrDefaultAsync(_ => _.Id == i);
							if (staffData != null)
							{
								// Same rule as the client block, except settings are looked up
								// under the "Office Lead" section.
								var staffNotification = await dbcon.BriletroNotificationSettings.FirstOrDefaultAsync(_ => _.StaffId == i && _.Section == "Office Lead");
								if (staffNotification?.EmailSettings != "0")
								{
									var tableContent = new StringBuilder();
									tableContent.AppendLine("<div class=\"section-block\">");
									tableContent.AppendLine("<table><thead><tr>");
									foreach (var pair in displayFields)
									{
										tableContent.AppendLine($"<th>{WebUtility.HtmlEncode(pair.Value)}</th>");
									}
									tableContent.AppendLine("<th>Details</th>");
									tableContent.AppendLine("</tr></thead><tbody><tr>");
									var idFields = new[] { "invoice_id", "unique_service_id", "project_id", "action_id" };
									foreach (var pair in displayFields)
									{
										var key = pair.Key;
										var value = dataFields.ContainsKey(key) ? dataFields[key]?.ToString() ?? "N/A" : "N/A";

										string displayValue;
										if (idFields.Contains(key) && !string.IsNullOrWhiteSpace(value))
											displayValue = $"#{WebUtility.HtmlEncode(value)}";
										else if (key == "total_amount" && dataFields.ContainsKey("total_amount"))
											displayValue = $"${Convert.ToDecimal(dataFields["total_amount"]):N2}";
										else
											displayValue = WebUtility.HtmlEncode(key is "email" or "URL" ? value : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value));

										tableContent.AppendLine($"<td>{displayValue}</td>");
									}
									var viewLink = dataFields.ContainsKey("link") ? dataFields["link"]?.ToString() : null;
									if (!string.IsNullOrEmpty(viewLink))
									{
										tableContent.AppendLine($"<td><a href=\"{WebUtility.HtmlEncode(viewLink)}\" class=\"button\" target=\"_blank\">View</a></td>");
									}
									else
									{
										tableContent.AppendLine($"<td></td>");
									}
									tableContent.AppendLine("</tr></tbody></table></div>");
									// The logo comes from the lead's brand row and is empty when
									// no active brand was loaded.
									emailBody = emailBody
										.Replace("{receiver_name}", staffData.FirstName + " " + staffData.LastName)
										.Replace("{section_name}", leadType)
										.Replace("{notification_message}", isOfcLead ? "A new office lead has been received." : "A new client lead has been received.")
										.Replace("{logo}", brandObj?.Logo ?? "")
										.Replace("{current_date}", DateTime.Now.ToString("MM/dd/yyyy"))
										.Replace("{current_year}", DateTime.Now.Year.ToString())
										.Replace("{table_content}", tableContent.ToString());
									var objEmail = new Email();
									// The sender is the same fixed address and name for every
									// office lead, whatever the lead's brand.
									objEmail.FromEmail = "info@brand-three.example";
									objEmail.SenderName = "Caldetia";
									objEmail.ToEmail = staffData.User;
									objEmail.ReceiverName = staffData.FirstName + " " + staffData.LastName;
									objEmail.Subject = "Notification: New Office Lead Received - " + fullName;
									objEmail.MsgBody = emailBody;
									await mailRepository.Execute(objEmail);
								}
							}
							GeneralNotification gNotification = new GeneralNotification();
							gNotification.NotificationText = $"OFFICE-LEAD(#{newLead.Id})";
							gNotification.Reference = "office_lead";
							gNotification.ReferenceId = newLead.Id;
							gNotification.Action = "insert";
							gNotification.TrackingStatus = string.Empty;
							gNotification.UserId = i;
							gNotification.AddedBy = 0;
							gNotification.AssignToUser = 0;
							lstGeneralNotification.Add(gNotification);
						}
						// Unlike the client block, this summary e-mail to a fixed address is sent
						// for every office lead, with no settings or null check.
						var templateBody = await System.IO.File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "EmailTemplate", "new_email_template.html"));
						var tableContentHtml = new StringBuilder();
						tableContentHtml.AppendLine("<div class=\"section-block\">");
						tableContentHtml.AppendLine("<table><thead><tr>");
						foreach (var pair in displayFields)
						{
							tableContentHtml.AppendLine($"<th>{WebUtility.HtmlEncode(pair.Value)}</th>");
						}
						tableContentHtml.AppendLine("<th>Details</th>");
						tableContentHtml.AppendLine("</tr></thead><tbody><tr>");
						var idFieldsList = new[] { "invoice_id", "unique_service_id", "project_id", "action_id" };
						foreach (var pair in displayFields)
						{
							var key = pair.Key;
							var value = dataFields.ContainsKey(key) ? dataFields[key]?.ToString() ?? "N/A" : "N/A";

							string displayValue;
							if (idFieldsList.Contains(key) && !string.IsNullOrWhiteSpace(value))
								displayValue = $"#{WebUtility.HtmlEncode(value)}";
							else if (key == "total_amount" && dataFields.ContainsKey("total_amount"))
								displayValue = $"${Convert.ToDecimal(dataFields["total_amount"]):N2}";
							else
								displayValue = WebUtility.HtmlEncode(key is "email" or "URL" ? value : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value));

							tableContentHtml.AppendLine($"<td>{displayValue}</td>");
						}
						var viewLinkAdmin = dataFields.ContainsKey("link") ? dataFields["link"]?.ToString() : null;
						if (!string.IsNullOrEmpty(viewLinkAdmin))
						{
							tableContentHtml.AppendLine($"<td><a href=\"{WebUtility.HtmlEncode(viewLinkAdmin)}\" class=\"button\" target=\"_blank\">View</a></td>");
						}
						else
						{
							tableContentHtml.AppendLine("<td></td>");
						}
						tableContentHtml.AppendLine("</tr></tbody></table></div>");
						var emailBodyAdmin = templateBody
							.Replace("{receiver_name}", "All")
							.Replace("{section_name}", leadType)
							.Replace("{notification_message}", isOfcLead ? "A new office lead has been received." : "A new client lead has been received.")
							.Replace("{logo}", brandObj?.Logo ?? "")
							.Replace("{current_date}", DateTime.Now.ToString("MM/dd/yyyy"))
							.Replace("{current_year}", DateTime.Now.Year.ToString())
							.Replace("{table_content}", tableContentHtml.ToString());
						var objEmailAdmin = new Email();
						objEmailAdmin.FromEmail = "info@brand-three.example";
						objEmailAdmin.SenderName = "Caldetia";
						objEmailAdmin.ToEmail = "office-leads@channel.example";
						objEmailAdmin.ReceiverName = "All";
						objEmailAdmin.Subject = "Notification: New Office Lead Received - " + fullName;
						objEmailAdmin.MsgBody = emailBodyAdmin;
						await mailRepository.Execute(objEmailAdmin);
					}
					// The second save writes the notifications and the automatic interaction
					// (Labels 3, Status 1) inside the same transaction. The commit that follows
					// makes the lead and all of these visible together.
					dbcon.GeneralNotifications.AddRange(lstGeneralNotification);
					LeadInteraction newLeadInteraction = new LeadInteraction
					{
						Type = "automatic",
						LeadId = newLead.Id,
						Labels = 3,
						Message = string.Empty,
						CreatedBy = 0,
						Status = 1
					};
					dbcon.LeadInteractions.Add(newLeadInteraction);
					await dbcon.SaveChangesAsync();
					rtnMsg.Massage = "Lead Successfully Added";
					rtnMsg.FailureStatus = false;
					rtnMsg.StatusCode = 200;
					// The commit is reached only here; an exception anywhere earlier skips it.
					await transaction.CommitAsync();
				}
				// When data was null this returns the new response untouched, with no status or
				// message set in this method.
				return rtnMsg;
			}
			catch (Exception ex)
			{
				// Rolling back undoes both saves, so a failure in any query, file read or e-mail
				// leaves no lead behind. The caller gets the exception message with status 500.
				await transaction.RollbackAsync();
				UserChatResponseViewModel rtnMsg = new UserChatResponseViewModel();
				rtnMsg.FailureStatus = true;
				rtnMsg.Massage = ex.Message;
				rtnMsg.StatusCode = 500;
				return rtnMsg;
			}
		}

	}
}
