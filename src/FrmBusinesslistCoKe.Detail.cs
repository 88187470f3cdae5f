/*
 * For each queued target, the method opens its page in the embedded browser and rejects it if the
 * page is unreachable or has an empty title. Otherwise it reads address, city, state, name,
 * phones, website, photo, reviews, rating, coordinates, location and opening hours from the DOM
 * into a Lead, and stores the Lead in Result unless its ExtId already exists. Each handled target
 * is removed from Session.Targets and the session is saved, so a later run sees only the remaining
 * targets. After the loop it stops scraping, saves, waits briefly for pending results and reports
 * completion; any exception is logged with the last step reached.
 */
using Mapster;
using Obsalin.Shared.MyExtensions;
using Obsalin.Shared.ObsalinModels;
using Sunny.UI;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebView2.DevTools.Dom;
using Newtonsoft.Json;

namespace Obsalin
{
    public partial class FrmBusinesslistCoKe : FrmWithCallBack
    {
        public async Task GetDetail()
        {
            // Records the last stage reached so the catch block can log where a failure happened;
            // the values are markers only and skip some numbers.
            int step = 0;
            // LastProcess is set for the whole run and cleared to an empty string only after the
            // loop finishes, so a session saved mid-run still shows a job in progress.
            Session.LastProcess = Module1.SERT("ځڣڲڂڣڲڧگڪ", 70190790);
            // Holds the URL of the most recently visited lead; after the loop the browser is sent
            // back to it, and it stays empty if there were no targets.
            string _link = "";
            try
            {
                var progress = new ProgressTracker();
                progress.Owner = this;
                step = 1;
                int index = 0;
                // Total is fixed from the target count at the start; targets skipped as
                // unreachable, titleless or duplicate never advance the progress count.
                progress.Total = Session.Targets.Count;
                // The progress update goes through Invoke so it runs on the UI thread.
                Invoke(new Action(progress.UpdateProgress));

                step = 2;
                // A snapshot is iterated because the loop body calls RemoveAll on Session.Targets;
                // enumerating that collection directly while removing from it would throw.
                var targets = Session.Targets.ToList();
                foreach (var target in targets)
                {
                    // A new context per target; it receives the Lead below, and its Matches
                    // methods then serve as predicates for removing this target and for the
                    // duplicate check.
                    var context = new LeadContext();

                    // Stopping returns at once, skipping StopScrape, the final save and the
                    // completion message that run after the loop.
                    if (Session.IsProcessing == false) return;

                    step = 3;
                    // Mapster builds a new Lead from the target's matching properties, so fields
                    // the page does not supply keep their mapped values.
                    Lead lead = target.Adapt<Lead>();
                    context.Lead = lead;
                    // The index is 1-based for the log; the third target logs as 3 of Total.
                    index = index + 1;
                    _link = lead.Url;

                    AddLog(string.Format(Module1.SERT("\uFFE7ﾬ￡ﾼﾴ\uFFE7ﾭ￡ﾳ\uFFE7ﾮ￡ﾵﾼﾦﾼ\uFFE7ﾯ￡", 196280220), BaseConfig<FormTextConfig>.Current.GetDetail, index, progress.Total, lead.Name), "", true);

                    // Waits up to 30000 ms for navigation, then a further 500 ms before the page
                    // is queried.
                    await Browser.NavigateAndWaitAsync(lead.Url, 30000);

                    await Task.Delay(500);

                    if (Session.IsProcessing == false) return;

                    step = 5;
                    // Looks for the browser's own "can't be reached" error text; finding it means
                    // the listing could not be loaded.
                    var nf = await Driver.FindElementSafe($"//div[contains(.,'This site can’t be reached')]", true);
                    if (nf != null)
                    {
                        AddLog(string.Format("{0} > {1} > {2}", step, lead.Url, BaseConfig<FormTextConfig>.Current.DetailDataNotFound), Module1.SERT("蒣蒕蒆蒚", 1354532084), true);
                        // The unreachable target is dropped so it is not retried, and no lead is
                        // recorded; the random delay at the end of the loop still applies.
                        Session.Targets.RemoveAll(context.MatchesTargetIdFirst);
                    }
                    else
                    {
                        step = 6;
                        string title = "";
                        // The title text is read by running a script against the title element; if
                        // the element is not found, the title stays empty.
                        var wait = await Driver.WaitForXPathAsync($"//title");
                        if (wait != null)
                        {
                            title = await wait.EvaluateFunctionAsync<string>(Module1.SERT("⼷⽲⽯⽬⽲⼷⽼⼺⼠⼷⼴", 817704786), wait);
                        }

                        step = 8;
                        // A page with an empty title is treated as a missing listing: it is logged
                        // and its target removed without producing a lead.
                        if (string.IsNullOrEmpty(title))
                        {
                            AddLog(string.Format("{0} > {1} > {2}", step, lead.Url, BaseConfig<FormTextConfig>.Current.LinkToUserNotFound), Module1.SERT("彾彉彉彔彉", 871980859), true);
                            Session.Targets.RemoveAll(context.MatchesTargetIdSecond);
                        }
                        else
                        {
                            step = 9;

                            //Address
                            {
                                // The address is found relative to the name heading: the script
                                // climbs two parents and takes the first address or .js-address
                                // element, returning an empty string when neither exists.
                                WebView2.DevTools.Dom.HtmlElement ShopTitle = await Driver.FindElementSafe($"//h1//span[@itemprop='name']", true);
                                if (ShopTitle != null)
                                {
                                    //注入JavaScript代码调用
                                    string AutoAddress = await ShopTitle.EvaluateFunctionAsync<string>("el => el.parentElement.parentElement.querySelector('address,.js-address')?.innerText ?? ''", ShopTitle);

                                    // Only the part before the first separator is kept; Split
                                    // always returns at least one element, so FirstOrDefault
                                    // yields a string here.
                                    AutoAddress = AutoAddress.Split(Module1.SERT("淖", 245001706)).FirstOrDefault().Trim();
                                    AutoAddress = AutoAddress.Replace(Module1.SERT("葒", 1465812094), "").Trim();
                                    lead.Address = AutoAddress;
                                }
                            }

                            //City
                            {
                                var elCity = await Driver.FindElementSafe(Module1.SERT("ᙅᙅᘎᘃᘜᘱᘪᘉᘆᘋᘙᘙᙗᙍᘞᘏᘒᘞᙊᘆᘅᘉᘋᘞᘃᘅᘄᙍᘷᙅᘋᘱᘉᘅᘄᘞᘋᘃᘄᘙᙂᘪᘉᘆᘋᘙᘙᙆᙍᘉᘃᘞᘓᙍᙃᘷ", 1673533034), true);
                                if (elCity != null)
                                {
                                    await elCity.ScrollIntoViewIfNeededAsync();
                                    lead.City = await elCity.EvaluateFunctionAsync<string>("el => el.innerText", elCity);
                                }
                            }

                            //State
                            {
                                // State is taken by position from the sixth breadcrumb item's
                                // link; a page with fewer breadcrumbs leaves State as mapped.
                                var breadcrumb1 = await Driver.FindElementSafe($"//ul[starts-with(@class,'breadcrumbs')]/li[6]//a", true);
                                if (breadcrumb1 != null)
                                {
                                    lead.State = await breadcrumb1.EvaluateFunctionAsync<string>("el => el.innerText", breadcrumb1);
                                }
                            }

                            // Country is always cleared and Category comes from the session rather
                            // than from the page.
                            lead.Country = "";
                            lead.Category = Session.Category;

                            step = 11;
                            // ExtId is cut from the page title, ending at a separator, and is the
                            // key for the duplicate check that follows.
                            lead.ExtId = StringHelper.GetBetween(title, "", Module1.SERT("枚", 520054709));

                            // The duplicate check runs before the remaining fields are scraped, so
                            // a listing already in Result costs no further page queries.
                            var duplicate = Result.Datas.Where(context.MatchesLeadExtId).FirstOrDefault();
                            if (duplicate != null)
                            {
                                AddLog(string.Format("{0} > {1} > {2}", step, lead.Url, BaseConfig<FormTextConfig>.Current.DuplicateData), Module1.SERT("嶮嶉嶁嶈", 6249959), true);
                                // Duplicates are removed from the queue but not added again, and
                                // they do not advance the progress count.
                                Session.Targets.RemoveAll(context.MatchesTargetIdThird);
                            }
                            else
                            {
                                //Name
                                {
                                    // The name is read from the same heading used for the address
                                    // and replaces the mapped name that was already shown in the
                                    // log line.
                                    var elName = await Driver.FindElementSafe($"//h1//span[@itemprop='name']", true);
                                    if (elName != null)
                                    {
                                        lead.Name = await elName.EvaluateFunctionAsync<string>("el => el.innerText", elName);
                                    }
                                }

                                //Phone
                                string phone = "";
                                string phone2 = "";
                                string otherPhone = "";
                                string otherPhone2 = "";
                                // The keyword is the text in PhoneFormat between two markers;
                                // CleanPhone replaces its first occurrence in each phone
                                // candidate.
                                string keyword = StringHelper.GetBetween(Session.Cfg.PhoneFormat, Module1.SERT("똛", 1656731184), Module1.SERT("㧦", 2080455119));

                                step = 12;
                                {
                                    // Phones are gathered in layers: this element is tried first,
                                    // the business-phone block fills only what is still empty, and
                                    // all results are formatted once at the end.
                                    var elPhone = await Driver.FindElementSafe(Module1.SERT("ﷷﷷﶼﶱﶮﶃﶬﶽﶠﶬﷰﷱ\uFDE5﷿ﶈﶰﶷﶶﶽﷸﶖﶭﶵﶺﶽﶪ﷿ﶅﷷﶾﶷﶴﶴﶷﶯﶱﶶﶿﷵﶫﶱﶺﶴﶱﶶﶿ\uFDE2\uFDE2ﶼﶱﶮ", 2035154392), true);
                                    if (elPhone != null)
                                    {
                                        string phoneText = await elPhone.EvaluateFunctionAsync<string>(Module1.SERT("⚅⛀⛝⛞⛀⚅⛎⚉⚎⚎⚅⚒⚨⚴⚭⚬", 648619744), elPhone);

                                        // The first candidate is the text before the first
                                        // separator of the element's text.
                                        phone = phoneText.Split(Module1.SERT("蒹", 88900741)).FirstOrDefault();
                                        if (phone.Contains(Module1.SERT("༭", 2038697730)))
                                        {
                                            // Only when the candidate contains a second marker is
                                            // it split again and its first part cleaned into
                                            // Phone.
                                            phone = phone.Split(Module1.SERT("炑", 1432187070)).FirstOrDefault();
                                            if (!string.IsNullOrEmpty(phone))
                                            {
                                                // When cleaning leaves nothing, CleanPhone returns
                                                // null, and the null-coalescing operator keeps the
                                                // Phone value already on the lead.
                                                lead.Phone = CleanPhone(phone, keyword, Module1.SERT("㖜", 1858680236),
                                                    Module1.SERT("덷", 429765466), Module1.SERT("剻", 137843280), Module1.SERT("\uEEBA", 1930686106),
                                                    Module1.SERT("ꓜ", 975348980), Module1.SERT("⪞", 1779182263), Module1.SERT("錏", 677942049)) ?? lead.Phone;
                                            }

                                            // Phone2 is the last segment of the same split; with
                                            // no separator it equals phone, Contains is true, and
                                            // Phone2 is not set twice to the same number.
                                            phone2 = phone.Split(Module1.SERT("\uEE33", 2047602204)).LastOrDefault();
                                            if (!phone2.Contains(phone))
                                            {
                                                lead.Phone2 = CleanPhone(phone2, keyword, Module1.SERT("綫", 1454931355),
                                                    Module1.SERT("ᮂ", 1406278575), Module1.SERT("乵", 571887198), Module1.SERT("ꟾ", 915449822),
                                                    Module1.SERT("Ǎ", 1900413413), Module1.SERT("쾹", 227331984), Module1.SERT("杙", 1823565687)) ?? lead.Phone2;
                                            }
                                        }

                                        // Fallback when the marker branch did not run or cleaning
                                        // produced nothing: the unsplit first segment is cleaned
                                        // into Phone.
                                        if (string.IsNullOrEmpty(lead.Phone))
                                        {
                                            if (!string.IsNullOrEmpty(phone))
                                            {
                                                lead.Phone = CleanPhone(phone, keyword, Module1.SERT("\uD83A", 1256183818),
                                                    Module1.SERT("﹖", 455605883), Module1.SERT("ᝳ", 2035357528), Module1.SERT("\uDCC1", 1257823457),
                                                    Module1.SERT("啇", 1417303407), Module1.SERT("隸", 562493841), Module1.SERT("㋊", 2101949156)) ?? lead.Phone;
                                            }
                                        }

                                        // A second number is taken from between two markers in the
                                        // full text. If phone is empty, Contains returns true for
                                        // any text, so no Phone2 is taken here.
                                        phone2 = StringHelper.GetBetween(phoneText, Module1.SERT("᮲", 584719244), Module1.SERT("\uEDE1", 1414524381));
                                        if (!string.IsNullOrEmpty(phone2))
                                        {
                                            if (!phone2.Contains(phone))
                                            {
                                                if (string.IsNullOrEmpty(lead.Phone2))
                                                {
                                                    lead.Phone2 = CleanPhone(phone2, keyword, Module1.SERT("滊", 549940986),
                                                        Module1.SERT("茨", 1656455941), Module1.SERT("酰", 1168413019), Module1.SERT("﯉", 195361769),
                                                        Module1.SERT("鷐", 633904632), Module1.SERT("睺", 1319401299), Module1.SERT("臝", 1900380659)) ?? lead.Phone2;
                                                }
                                            }
                                        }
                                    }
                                }

                                {
                                    // The business-phone block is read after the first source and
                                    // only fills fields that are still empty.
                                    var elBusinessPhone = await Driver.FindElementSafe($"//div[starts-with(@class,'business-phone-')]", true);
                                    if (elBusinessPhone != null)
                                    {
                                        var information = await elBusinessPhone.EvaluateFunctionAsync<string>("el => el.innerText", elBusinessPhone);

                                        if (string.IsNullOrEmpty(lead.Phone))
                                        {
                                            // With no Phone yet, the first segment of this block
                                            // becomes Phone, and a marked span within it can
                                            // supply Phone2.
                                            otherPhone = information.Split(Module1.SERT("\uDE4A", 870702710)).FirstOrDefault();
                                            if (!string.IsNullOrEmpty(otherPhone))
                                            {
                                                lead.Phone = CleanPhone(otherPhone, keyword, Module1.SERT("㐛", 2083861547),
                                                    Module1.SERT("횟", 475190962), Module1.SERT("⬶", 1262758685), Module1.SERT("륬", 1597815116),
                                                    Module1.SERT("霰", 654939928), Module1.SERT("꒪", 948937859), Module1.SERT("硃", 923498605)) ?? lead.Phone;
                                            }

                                            if (string.IsNullOrEmpty(lead.Phone2))
                                            {
                                                otherPhone2 = StringHelper.GetBetween(information, Module1.SERT("䵲", 1747733836), Module1.SERT("憿", 1568825731));
                                                if (!string.IsNullOrEmpty(otherPhone2))
                                                {
                                                    lead.Phone2 = CleanPhone(otherPhone2, keyword, Module1.SERT("㠃", 1251817523),
                                                        Module1.SERT("䝤", 1773815625), Module1.SERT("纸", 1066761875), Module1.SERT("ᆃ", 1476596131),
                                                        Module1.SERT("詁", 1927776873), Module1.SERT("컳", 82366170), Module1.SERT("獑", 1815835519)) ?? lead.Phone2;
                                                }
                                            }
                                        }

                                        // With Phone already set, the block's first segment
                                        // becomes Phone2 unless it contains phone; phone is the
                                        // value from the first element, so if that element was
                                        // absent, phone is empty and this branch never sets
                                        // Phone2.
                                        if (!string.IsNullOrEmpty(lead.Phone))
                                        {
                                            if (string.IsNullOrEmpty(lead.Phone2))
                                            {
                                                otherPhone = information.Split(Module1.SERT("\uE09D", 235790497)).FirstOrDefault();
                                                if (otherPhone != null)
                                                {
                                                    if (!otherPhone.Contains(phone))
                                                    {
                                                        lead.Phone2 = CleanPhone(otherPhone, keyword, Module1.SERT("ꓸ", 201827528),
                                                            Module1.SERT("됳", 216970270), Module1.SERT("출", 1699335607), Module1.SERT("\uEA7E", 1186130526),
                                                            Module1.SERT("칃", 1582616171), Module1.SERT("炃", 266170538), Module1.SERT("븟", 306757169)) ?? lead.Phone2;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Formatting applies the configured phone format and initial-digit
                                // filter once, after every source has been tried, and skips empty
                                // values.
                                if (!string.IsNullOrEmpty(lead.Phone)) lead.Phone = StringHelper.FormatPhone(lead.Phone, Session.Cfg.PhoneFormat, Session.Cfg.FilterPhoneInitial);
                                if (!string.IsNullOrEmpty(lead.Phone2)) lead.Phone2 = StringHelper.FormatPhone(lead.Phone2, Session.Cfg.PhoneFormat, Session.Cfg.FilterPhoneInitial);

                                step = 13;

                                //Website
                                {
                                    var item = await Driver.FindElementSafe(Module1.SERT("⍹⍹⌲⌿⌠⌍⌖⌵⌺⌷⌥⌥⍫⍱⌢⌳⌮⌢⍶⌡⌳⌴⌺⌿⌸⌽⌥⍱⌋⍹⌷", 1850483542), true);
                                    if (item != null)
                                    {
                                        // The website element is scrolled into view before its
                                        // text is read, as is done for the city, reviews and
                                        // hours.
                                        await item.ScrollIntoViewIfNeededAsync();
                                        lead.Website = await item.EvaluateFunctionAsync<string>(@"el => el.innerText", item);
                                    }
                                }

                                //Photo
                                {
                                    var ph = await Driver.FindElementSafe(Module1.SERT("ڙڙۭۗ۶ۂ۟ۂۚۓڋڑ۵ۙۛۆۗۘۏږۆ۞ۙۂۙڑ۫", 2124089014), true);

                                    if (ph != null)
                                    {
                                        // The photo is stored as the element's src property, which
                                        // the browser reports as a resolved URL.
                                        lead.Photo = await ph.EvaluateFunctionAsync<string>("el => el.src", ph);
                                    }
                                }

                                step = 14;
                                {
                                    // Waits up to 30000 ms for an element before the reviews and
                                    // rating are read; the result is not used, so a timeout does
                                    // not skip those reads.
                                    await Driver.WaitElementSafe(Module1.SERT("ККѝЇѮсѐэсНМЈВѧѐуќѐтцВѨ", 1678902325), true, 30000);
                                }

                                //Reviews
                                {
                                    var elReviews = await Driver.FindElementSafe($"//div[@class='rating rating--large rating--clickable']//a/text()", true);

                                    if (elReviews != null)
                                    {
                                        await elReviews.ScrollIntoViewIfNeededAsync();

                                        var reviews = await elReviews.EvaluateFunctionAsync<string>(Module1.SERT("પ૯\u0AF2૱૯પૡદડડપઽછપષ\u0ABB", 1440680655), elReviews);
                                        // The review count is the first token of the link text and
                                        // is stored only when it differs from one fixed value.
                                        reviews = reviews.Split(Module1.SERT("館", 174324236)).FirstOrDefault();
                                        if (reviews != Module1.SERT("\uE79C", 725804972)) lead.Reviews = reviews;
                                    }
                                }

                                //Rating
                                {
                                    var elRating = await Driver.FindElementSafe($"//div[@class='rating rating--large rating--clickable']//ico", true);

                                    if (elRating != null)
                                    {
                                        var rating = await elRating.EvaluateFunctionAsync<string>($"el => el.innerHTML", elRating);

                                        // The rating is the icon's inner HTML, stored unless it
                                        // equals one fixed value.
                                        if (rating != Module1.SERT("맳맭맳", 1371191747)) lead.Rating = rating;
                                    }
                                }

                                step = 15;

                                //Latitude, Longitude
                                {
                                    var elMap = await Driver.FindElementSafe(Module1.SERT("힙힙ퟒퟟퟀퟭퟶퟟퟒ힋힑ퟛퟗퟆퟩퟕퟗퟘퟀퟗퟅ힑ퟫ", 879351734), true);
                                    if (elMap != null)
                                    {
                                        // Both coordinates come from the same map element:
                                        // latitude from its visible text and longitude from a
                                        // second script.
                                        lead.Latitude = await elMap.EvaluateFunctionAsync<string>("el => el.innerText", elMap);
                                        lead.Longitude = await elMap.EvaluateFunctionAsync<string>(Module1.SERT("㏢㎧㎺㎹㎧㏢㎩㏠㏢㏳㏆㏳㏳㏵㏮㏥㏲㏳㏢㎯㎠㏣㏦㏳㏦㎪㏪㏦㏷㎪㏫㏩㏠㎠㎮", 942814087), elMap);
                                    }
                                }

                                //Location
                                {
                                    var breadcrumb = await Driver.FindElementSafe($"//ul[starts-with(@class,'breadcrumbs')]", true);
                                    if (breadcrumb != null)
                                    {
                                        // Location is the whole breadcrumb text, while State above
                                        // is only its sixth item.
                                        lead.Location = await breadcrumb.EvaluateFunctionAsync<string>("el => el.innerText", breadcrumb);
                                    }
                                }

                                step = 16;

                                //OpenHours
                                {
                                    var elHours = await Driver.FindElementSafe($"//table[starts-with(@class,'key-value business-information--body')]", true);
                                    if (elHours != null)
                                    {
                                        await elHours.ScrollIntoViewIfNeededAsync();

                                        var openHours = await elHours.EvaluateFunctionAsync<string>("el => el.innerHTML", elHours);
                                        // Opening hours are stored as table HTML after one string
                                        // is removed and another is replaced.
                                        openHours = openHours.Replace(Module1.SERT("㓆", 1180513487), "").Replace(Module1.SERT("蓊", 1657898176), Module1.SERT("볕벉볕", 83344629));
                                        lead.OpenHours = openHours;
                                    }
                                }

                                step = 19;
                                // The target is removed before the lead is added, and the session
                                // is saved right after, so a saved session never still queues a
                                // target whose lead was just stored.
                                Session.Targets.RemoveAll(context.MatchesTargetIdFourth);
                                Result.AddData(lead);

                                Session.LastUpdate = DateTime.UtcNow;
                                // The form is cast to dynamic, so ReCount is resolved at run time;
                                // if it cannot be bound, the exception lands in the catch block
                                // and ends the run.
                                SaveSession(false);

                                ((dynamic)FrmMenu).ReCount(Account, Result.Datas.Count.ToString());

                                step = 20;
                                // Progress advances only here, after a lead has been stored.
                                Invoke(new Action(IncrementProgress));

                                step = 21;
                                // In debug mode the whole lead is logged as JSON.
                                if (Session.IsDebug) AddLog(JsonConvert.SerializeObject(lead), Module1.SERT("햒햵햽햴", 116970971), true);

                                if (Session.IsProcessing == false) return;
                            }
                        }
                    }

                    step = 22;
                    // Every target waits a random number of seconds between the configured bounds,
                    // including targets that were skipped; a value of 5 gives a 5000 ms pause.
                    int delayDetail = new RandomGenerator().RandomNumber(Session.Cfg.IntervalDetailMin, Session.Cfg.IntervalDetailMax);
                    ShowWaiting(delayDetail);
                    await Task.Delay(delayDetail * 1000); //sec
                }

                step = 23;
                // Reached only when the loop runs to the end; stopping midway returns before this
                // point.
                StopScrape();
                timerSaveSetting.Enabled = false;
                Session.LastProcess = "";
                Session.LastUpdate = DateTime.UtcNow;
                SaveSession(false);

                step = 24;
                // The wait runs at most 10000 / 100 = 100 rounds of 100 ms, about ten seconds, and
                // ends early once no result has Progres below 2.
                int limit = 10000;
                int processed = 0;
                while (processed < limit / 100)
                {
                    if (Result.Datas.Where(x => x.Progres < 2).Count() == 0) break;

                    await Task.Delay(100);
                    processed = processed + 1;
                }

                step = 25;
                // The browser returns to the last lead's page once the run is over.
                Browser.WebView.CoreWebView2.Navigate(_link);
                // The completion text comes from form configuration with the {ToolName}
                // placeholder filled in.
                string completedMessage = BaseConfig<FormTextConfig>.Current.Completed.Replace("{ToolName}", ToolName);
                AddLog(completedMessage, "", true);
                this.ShowSuccessDialog(completedMessage, true);
            }
            catch (Exception ex)
            {
                // Failures are logged with the last step and the exception message, and scraping
                // is stopped; the session is not saved here, so LastProcess stays set.
                AddLog(string.Format("{0} > 系统错误：{1}", step, ex.Message), Module1.SERT("狿狈狈狕狈", 1632662202), true);
                StopScrape();
            }

            // Removes every noise string from the value and returns null if nothing is left;
            // otherwise it replaces only the first literal occurrence of the keyword. An empty or
            // null keyword yields an empty pattern, which matches at position 0, so "123" with
            // replacement "X" becomes "X123".
            string CleanPhone(string value, string keywordText, string replacement, params string[] noise)
            {
                string cleaned = value.ReplaceByEmpty(noise);
                var keywordRegex = new Regex(Regex.Escape(keywordText ?? ""));
                if (string.IsNullOrEmpty(cleaned)) return null;
                return keywordRegex.Replace(cleaned, replacement, 1);
            }
        }
    }
}
