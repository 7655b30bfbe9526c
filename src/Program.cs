/*
 * Holds the cleaner's shared settings, its translated text and the disk work behind the window.
 * Items builds the cleanup categories, each pairing a Measure function that totals reclaimable
 * bytes with a Clean function that removes them or, when passed the dry flag, only writes what it
 * would do to Log. Most of the file work runs through the recursive Walk, which both measures and
 * deletes. Text comes from the table T: one row per text id, one column per language in Langs
 * order, chosen by Lang. Main picks the starting language, applies command-line flags, then runs
 * the WPF application with MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace EvsaFen
{
    internal static class Program
    {
        /// <summary>
        /// Set by --dry-run and also by --shot, so a screenshot run is always a dry run as well.
        /// </summary>
        public static bool Dry;
        public static string Shot;
        public static string Lang = "en";
        public static bool Demo;
        /// <summary>
        /// Steps append their problems and planned actions here instead of throwing; SaveLog writes
        /// the whole list out.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// Position in this array is the column index into every row of T, and LangNames must keep
        /// the same order so each name lines up with its code.
        /// </summary>
        public static readonly string[] Langs = new string[] { "te", "hi", "ta", "kn", "ml", "en" };
        public static readonly string[] LangNames = new string[] { "తెలుగు", "हिंदी", "தமிழ்", "ಕನ್ನಡ", "മലയാളം", "English" };
        /// <summary>
        /// Each row holds exactly six strings in Langs order; rows containing {0} are format
        /// patterns that expect one value, such as a size from Gb or a count.
        /// </summary>
        static readonly Dictionary<string, string[]> T = new Dictionary<string, string[]> {
            {"title",       new string[]{"C డ్రైవ్ క్లీనర్", "C ड्राइव क्लीनर", "C டிரைவ் கிளீனர்", "C ಡ್ರೈವ್ ಕ್ಲೀನರ್", "C ഡ്രൈവ് ക്ലീനർ", "C Drive Cleaner"}},
            {"head_ready",  new string[]{"మీ PC ని స్కాన్ చేద్దాం", "चलिए आपका PC स्कैन करें", "உங்கள் PC-ஐ ஸ்கேன் செய்வோம்", "ನಿಮ್ಮ PC ಸ್ಕ್ಯಾನ್ ಮಾಡೋಣ", "നമുക്ക് PC സ്കാൻ ചെയ്യാം", "Let's scan your PC"}},
            {"hint",        new string[]{"ఎంత ఖాళీ చేయొచ్చో చూడటానికి స్కాన్ నొక్కండి", "कितनी जगह खाली हो सकती है, देखने के लिए स्कैन दबाएँ", "எவ்வளவு இடம் காலி செய்யலாம் என்று பார்க்க ஸ்கேன் அழுத்தவும்", "ಎಷ್ಟು ಜಾಗ ಖಾಲಿ ಮಾಡಬಹುದು ಎಂದು ನೋಡಲು ಸ್ಕ್ಯಾನ್ ಒತ್ತಿರಿ", "എത്ര സ്ഥലം ഒഴിവാക്കാമെന്ന് കാണാൻ സ്കാൻ അമർത്തുക", "Press Scan to see how much space you can free"}},
            {"head_found",  new string[]{"మీ PC లో {0} ఖాళీ చేయొచ్చు", "आपके PC में {0} खाली हो सकता है", "உங்கள் PC-யில் {0} காலி செய்யலாம்", "ನಿಮ್ಮ PC ಯಲ್ಲಿ {0} ಖಾಲಿ ಮಾಡಬಹುದು", "നിങ്ങളുടെ PC-യിൽ {0} ഒഴിവാക്കാം", "You can free {0} on this PC"}},
            {"sub_found",   new string[]{"స్కాన్ పూర్తయింది · {0} రకాల అనవసర ఫైల్స్ దొరికాయి", "स्कैन पूरा · {0} तरह की बेकार फ़ाइलें मिलीं", "ஸ்கேன் முடிந்தது · {0} வகை தேவையற்ற கோப்புகள்", "ಸ್ಕ್ಯಾನ್ ಮುಗಿದಿದೆ · {0} ರೀತಿಯ ಅನಗತ್ಯ ಫೈಲ್\u200cಗಳು ಸಿಕ್ಕಿವೆ", "സ്കാൻ പൂർത്തിയായി · {0} തരം അനാവശ്യ ഫയലുകൾ", "Scan complete · {0} kinds of junk files found"}},
            {"head_done",   new string[]{"పూర్తయింది! {0} ఖాళీ అయింది", "हो गया! {0} खाली हुआ", "முடிந்தது! {0} காலியானது", "ಮುಗಿಯಿತು! {0} ಖಾಲಿಯಾಯಿತು", "കഴിഞ്ഞു! {0} ഒഴിവായി", "Done! {0} freed"}},
            {"scan",        new string[]{"స్కాన్ చేయండి", "स्कैन करें", "ஸ்கேன் செய்", "ಸ್ಕ್ಯಾನ್ ಮಾಡಿ", "സ്കാൻ ചെയ്യുക", "Scan"}},
            {"rescan",      new string[]{"మళ్ళీ స్కాన్", "फिर से स्कैन", "மீண்டும் ஸ்கேன்", "ಮತ್ತೆ ಸ್ಕ್ಯಾನ್", "വീണ്ടും സ്കാൻ", "Scan again"}},
            {"scanning",    new string[]{"స్కాన్ చేస్తోంది…", "स्कैन हो रहा है…", "ஸ்கேன் செய்கிறது…", "ಸ್ಕ್ಯಾನ್ ಆಗುತ್ತಿದೆ…", "സ്കാൻ ചെയ്യുന്നു…", "Scanning…"}},
            {"clean",       new string[]{"క్లీన్ చేయండి", "साफ़ करें", "சுத்தம் செய்", "ಸ್ವಚ್ಛಗೊಳಿಸಿ", "വൃത്തിയാക്കുക", "Clean now"}},
            {"cleaning",    new string[]{"క్లీన్ చేస్తోంది…", "साफ़ हो रहा है…", "சுத்தம் செய்கிறது…", "ಸ್ವಚ್ಛಗೊಳಿಸುತ್ತಿದೆ…", "വൃത്തിയാക്കുന്നു…", "Cleaning…"}},
            {"confirm",     new string[]{"ఎంచుకున్నవి క్లీన్ చేయాలా? మీ ఫోటోలు, డాక్యుమెంట్లు, ఫైల్స్ ముట్టుకోము.", "चुने हुए आइटम साफ़ करें? आपकी फ़ोटो, दस्तावेज़ और फ़ाइलें नहीं छुई जाएँगी।", "தேர்ந்தெடுத்தவற்றை சுத்தம் செய்யவா? உங்கள் புகைப்படங்கள், ஆவணங்கள், கோப்புகள் தொடப்படாது.", "ಆಯ್ಕೆ ಮಾಡಿದವನ್ನು ಸ್ವಚ್ಛಗೊಳಿಸಬೇಕೇ? ನಿಮ್ಮ ಫೋಟೋಗಳು, ದಾಖಲೆಗಳು, ಫೈಲ್\u200cಗಳನ್ನು ಮುಟ್ಟುವುದಿಲ್ಲ.", "തിരഞ്ഞെടുത്തവ വൃത്തിയാക്കണോ? നിങ്ങളുടെ ഫോട്ടോകളും ഡോക്യുമെന്റുകളും ഫയലുകളും തൊടില്ല.", "Clean the selected items? Your photos, documents and files will not be touched."}},
            {"dry",         new string[]{"(టెస్ట్ మోడ్ – ఏదీ డిలీట్ చేయలేదు)", "(टेस्ट मोड – कुछ भी डिलीट नहीं हुआ)", "(சோதனை முறை – எதுவும் நீக்கப்படவில்லை)", "(ಪರೀಕ್ಷಾ ಮೋಡ್ – ಏನನ್ನೂ ಅಳಿಸಿಲ್ಲ)", "(ടെസ്റ്റ് മോഡ് – ഒന്നും ഡിലീറ്റ് ചെയ്തിട്ടില്ല)", "(Test mode – nothing deleted)"}},
            {"browser_open",new string[]{"బ్రౌజర్ క్యాష్ కోసం Chrome/Edge మూసేయండి", "ब्राउज़र कैश के लिए Chrome/Edge बंद करें", "பிரவுசர் கேஷுக்கு Chrome/Edge-ஐ மூடவும்", "ಬ್ರೌಸರ್ ಕ್ಯಾಶ್\u200cಗೆ Chrome/Edge ಮುಚ್ಚಿ", "ബ്രൗസർ കാഷിനായി Chrome/Edge അടയ്ക്കുക", "Close Chrome/Edge to clean the browser cache"}},
            {"safe",        new string[]{"సురక్షితం — మీ ఫోటోలు, డాక్యుమెంట్లు ముట్టుకోదు", "सुरक्षित — आपकी फ़ोटो, दस्तावेज़ नहीं छूता", "பாதுகாப்பானது — படங்கள், ஆவணங்களைத் தொடாது", "ಸುರಕ್ಷಿತ — ನಿಮ್ಮ ಫೋಟೋ, ದಾಖಲೆಗಳನ್ನು ಮುಟ್ಟುವುದಿಲ್ಲ", "സുരക്ഷിതം — ഫോട്ടോ, ഡോക്യുമെന്റുകൾ തൊടില്ല", "Safe — never touches your photos or documents"}},
            {"what",        new string[]{"ఏం క్లీన్ చేయాలి?", "क्या साफ़ करना है?", "எதை சுத்தம் செய்ய வேண்டும்?", "ಏನನ್ನು ಸ್ವಚ್ಛಗೊಳಿಸಬೇಕು?", "എന്ത് വൃത്തിയാക്കണം?", "What to clean"}},
            {"size",        new string[]{"సైజు", "साइज़", "அளவு", "ಗಾತ್ರ", "വലിപ്പം", "Size"}},
            {"gauge_free",  new string[]{"ఖాళీ / {0} GB", "खाली / {0} GB", "காலி / {0} GB", "ಖಾಲಿ / {0} GB", "ഒഴിവ് / {0} GB", "free of {0} GB"}},
            {"more",        new string[]{"మరిన్ని ఉచిత Tools", "और फ्री Tools", "மேலும் இலவச Tools", "ಇನ್ನಷ್ಟು ಉಚಿತ Tools", "കൂടുതൽ സൗജന്യ Tools", "More free tools"}},
            {"slow",        new string[]{"ఈ Windows స్టెప్\u200cకు 10–30 నిమిషాలు పడుతుంది. PC ఆగిపోలేదు.", "इस Windows स्टेप में 10–30 मिनट लगते हैं। PC अटका नहीं है।", "இந்த Windows படிக்கு 10–30 நிமிடம் ஆகும். PC நின்றுவிடவில்லை.", "ಈ Windows ಹಂತಕ್ಕೆ 10–30 ನಿಮಿಷ ಬೇಕು. PC ನಿಂತಿಲ್ಲ.", "ഈ Windows ഘട്ടത്തിന് 10–30 മിനിറ്റ് എടുക്കും. PC നിന്നുപോയിട്ടില്ല.", "This Windows step takes 10–30 minutes. The PC is not stuck."}},
            {"close_busy",  new string[]{"క్లీనింగ్ ఇంకా జరుగుతోంది. ఇప్పుడు మూసేస్తే, ప్రస్తుత Windows స్టెప్ బ్యాక్\u200cగ్రౌండ్\u200cలో సురక్షితంగా పూర్తవుతుంది, ఏమీ పాడవదు. మిగతావి క్లీన్ కావు. అయినా మూసేయాలా?", "सफ़ाई अभी चल रही है। अभी बंद करने पर मौजूदा Windows स्टेप बैकग्राउंड में सुरक्षित रूप से पूरा होगा, कुछ भी खराब नहीं होगा। बाकी आइटम साफ़ नहीं होंगे। फिर भी बंद करें?", "சுத்தம் இன்னும் நடக்கிறது. இப்போது மூடினால், தற்போதைய Windows படி பின்னணியில் பாதுகாப்பாக முடியும், எதுவும் பாதிக்காது. மீதமுள்ளவை சுத்தம் ஆகாது. இருந்தாலும் மூடவா?", "ಸ್ವಚ್ಛತೆ ಇನ್ನೂ ನಡೆಯುತ್ತಿದೆ. ಈಗ ಮುಚ್ಚಿದರೆ, ಈಗಿನ Windows ಹಂತ ಹಿನ್ನೆಲೆಯಲ್ಲಿ ಸುರಕ್ಷಿತವಾಗಿ ಮುಗಿಯುತ್ತದೆ, ಏನೂ ಹಾಳಾಗುವುದಿಲ್ಲ. ಉಳಿದವು ಸ್ವಚ್ಛವಾಗುವುದಿಲ್ಲ. ಆದರೂ ಮುಚ್ಚಬೇಕೇ?", "ശുചീകരണം ഇപ്പോഴും നടക്കുന്നു. ഇപ്പോൾ അടച്ചാൽ, നിലവിലെ Windows ഘട്ടം പശ്ചാത്തലത്തിൽ സുരക്ഷിതമായി പൂർത്തിയാകും, ഒന്നും കേടാകില്ല. ബാക്കിയുള്ളവ വൃത്തിയാകില്ല. എന്നിട്ടും അടയ്ക്കണോ?", "Cleaning is still running. If you close now, the current Windows step will finish safely in the background and nothing will be harmed. The remaining items will not be cleaned. Close anyway?"}},

            {"temp",        new string[]{"తాత్కాలిక ఫైల్స్", "अस्थायी फ़ाइलें", "தற்காலிக கோப்புகள்", "ತಾತ್ಕಾಲಿಕ ಫೈಲ್\u200cಗಳು", "താൽക്കാലിക ഫയലുകൾ", "Temporary files"}},
            {"temp_d",      new string[]{"Apps వదిలేసిన పాత temp ఫైల్స్", "ऐप्स द्वारा छोड़ी गई पुरानी temp फ़ाइलें", "ஆப்கள் விட்டுச்சென்ற பழைய temp கோப்புகள்", "ಆ್ಯಪ್\u200cಗಳು ಬಿಟ್ಟುಹೋದ ಹಳೆಯ temp ಫೈಲ್\u200cಗಳು", "ആപ്പുകൾ ബാക്കിവെച്ച പഴയ temp ഫയലുകൾ", "Old temp files left behind by apps"}},
            {"browser",     new string[]{"Chrome, Edge క్యాష్", "Chrome और Edge कैश", "Chrome, Edge கேஷ்", "Chrome, Edge ಕ್ಯಾಶ್", "Chrome, Edge കാഷ്", "Chrome & Edge cache"}},
            {"browser_d",   new string[]{"అవసరమైతే బ్రౌజర్ మళ్ళీ download చేసుకుంటుంది", "ज़रूरत पड़ने पर ब्राउज़र इन्हें फिर से डाउनलोड कर लेगा", "தேவைப்பட்டால் பிரவுசர் மீண்டும் டவுன்லோட் செய்யும்", "ಬೇಕಾದಾಗ ಬ್ರೌಸರ್ ಮತ್ತೆ ಡೌನ್\u200cಲೋಡ್ ಮಾಡಿಕೊಳ್ಳುತ್ತದೆ", "ആവശ്യമെങ്കിൽ ബ്രൗസർ വീണ്ടും ഡൗൺലോഡ് ചെയ്യും", "The browser downloads these again when needed"}},
            {"wu",          new string[]{"పాత Windows Update ఫైల్స్", "पुरानी Windows Update फ़ाइलें", "பழைய Windows Update கோப்புகள்", "ಹಳೆಯ Windows Update ಫೈಲ್\u200cಗಳು", "പഴയ Windows Update ഫയലുകൾ", "Old Windows Update files"}},
            {"wu_d",        new string[]{"ఇన్\u200cస్టాల్ అయిపోయిన updates", "पहले से इंस्टॉल हो चुके अपडेट", "ஏற்கனவே இன்ஸ்டால் ஆன அப்டேட்கள்", "ಈಗಾಗಲೇ ಇನ್\u200cಸ್ಟಾಲ್ ಆದ ಅಪ್\u200cಡೇಟ್\u200cಗಳು", "ഇതിനകം ഇൻസ്റ്റാൾ ചെയ്ത അപ്ഡേറ്റുകൾ", "Updates that are already installed"}},
            {"thumbs",      new string[]{"థంబ్\u200cనెయిల్ క్యాష్", "थंबनेल कैश", "தம்ப்நெயில் கேஷ்", "ಥಂಬ್\u200cನೇಲ್ ಕ್ಯಾಶ್", "തംബ്\u200cനെയിൽ കാഷ്", "Thumbnail cache"}},
            {"thumbs_d",    new string[]{"ఫోటో preview బొమ్మలు", "फ़ोटो के छोटे preview चित्र", "புகைப்பட preview படங்கள்", "ಫೋಟೋ preview ಚಿತ್ರಗಳು", "ഫോട്ടോ preview ചിത്രങ്ങൾ", "Small photo preview images"}},
            {"recycle",     new string[]{"రీసైకిల్ బిన్", "रीसायकल बिन", "ரீசைக்கிள் பின்", "ರಿಸೈಕಲ್ ಬಿನ್", "റീസൈക്കിൾ ബിൻ", "Recycle Bin"}},
            {"recycle_d",   new string[]{"డిలీట్ చేసిన ఫైల్స్ — తర్వాత తిరిగి రావు", "डिलीट की गई फ़ाइलें — बाद में वापस नहीं आएँगी", "நீக்கிய கோப்புகள் — பிறகு திரும்ப வராது", "ಅಳಿಸಿದ ಫೈಲ್\u200cಗಳು — ನಂತರ ಮರಳಿ ಬರುವುದಿಲ್ಲ", "ഡിലീറ്റ് ചെയ്ത ഫയലുകൾ — പിന്നീട് തിരികെ കിട്ടില്ല", "Files you deleted — they cannot be restored after"}},
            {"warn",        new string[]{"ముందు చెక్ చేసుకోండి", "पहले जाँच लें", "முதலில் சரிபார்க்கவும்", "ಮೊದಲು ಪರಿಶೀಲಿಸಿ", "ആദ്യം പരിശോധിക്കുക", "check first"}},
            {"dism",        new string[]{"Windows డీప్ క్లీనప్", "Windows डीप क्लीनअप", "Windows ஆழமான சுத்தம்", "Windows ಆಳವಾದ ಸ್ವಚ್ಛತೆ", "Windows ആഴത്തിലുള്ള ശുചീകരണം", "Windows deep cleanup"}},
            {"dism_d",      new string[]{"10–30 నిమిషాలు పడుతుంది", "10–30 मिनट लगते हैं", "10–30 நிமிடம் ஆகும்", "10–30 ನಿಮಿಷ ಬೇಕು", "10–30 മിനിറ്റ് എടുക്കും", "Takes 10–30 minutes"}}
        };
        readonly static string WinDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        readonly static string LocalApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        // 48 h: anything a program created that recent might still be in use.
        readonly static TimeSpan TwoDays = TimeSpan.FromHours(48);

        /// <summary>
        /// Looks up the text id and returns the column for the current language, so Lang must be
        /// one of the codes in Langs.
        /// </summary>
        public static string S(string key)
        {
            string[] a;
            // An unknown key comes back unchanged, so a missing row shows its raw id on screen
            // instead of failing.
            return T.TryGetValue(key, out a) ? a[Array.IndexOf(Langs, Lang)] : key;
        }

        /// <summary>
        /// Formats a byte count in binary units, whole megabytes below 1 GiB and one decimal in
        /// gigabytes from there up.
        /// </summary>
        public static string Gb(long bytes)
        {
            // Negative means "not measured"; the deep cleanup item reports -1, so it shows a dash.
            if (bytes < 0) return "—";
            // Example: 524,288,000 bytes is under 1 GiB and prints "500 MB"; 1,610,612,736 bytes
            // prints "1.5 GB".
            return (bytes < 1024L * 1024 * 1024)
                ? string.Format(CultureInfo.InvariantCulture, "{0:0} MB", bytes / (1024.0 * 1024))
                : string.Format(CultureInfo.InvariantCulture, "{0:0.0} GB", bytes / (1024.0 * 1024 * 1024));
        }

        // Never follow links.
        static bool IsLink(FileSystemInfo f)
        {
            return (f.Attributes & FileAttributes.ReparsePoint) != 0;
        }

        // Walks a directory matching pattern; delete==false => just measure, else delete.
        static long Walk(string dir, TimeSpan minAge, string pattern, bool delete, bool dry)
        {
            // Sum of the lengths of files that matched and passed the age check; when deleting,
            // only files whose delete did not throw are counted.
            long total = 0;
            DirectoryInfo d;
            // A missing folder, a folder that is itself a link, or one that cannot be opened
            // yields 0 and touches nothing.
            try { d = new DirectoryInfo(dir); if (!d.Exists || IsLink(d)) return 0; }
            catch { return 0; }
            // With minAge of 48 h, a file last written 30 h ago is newer than the cutoff and is
            // skipped; with TimeSpan.Zero the cutoff is now, so nearly every file qualifies.
            DateTime cutoff = DateTime.Now - minAge;
            FileInfo[] files = new FileInfo[0];
            // If the folder cannot be listed, the empty array is kept and the walk still goes on
            // to subfolders.
            try { files = d.GetFiles(pattern); } catch { }
            foreach (FileInfo f in files)
            {
                try
                {
                    // Linked files are skipped so a link never leads the walk into another
                    // location.
                    if (IsLink(f) || f.LastWriteTime > cutoff) continue;
                    // The length is read before deleting, because it cannot be read afterwards.
                    long len = f.Length;
                    if (delete)
                    {
                        if (dry) Log.Add("would delete " + f.FullName);
                        else { f.Attributes = FileAttributes.Normal; f.Delete(); }
                    }
                    // An exception from the delete jumps to the empty catch, so a file that could
                    // not be removed is not added to the freed total.
                    total += len;
                }
                catch { }
            }
            // A specific pattern, such as the thumbnail one, only looks at the top folder; only
            // "*" recurses.
            if (pattern != "*") return total;
            DirectoryInfo[] subs = new DirectoryInfo[0];
            try { subs = d.GetDirectories(); } catch { }
            foreach (DirectoryInfo sd in subs)
            {
                if (IsLink(sd)) continue;
                // Recursion with the same settings, so the age limit and dry flag apply at every
                // depth.
                total += Walk(sd.FullName, minAge, pattern, delete, dry);
                if (delete && !dry)
                {
                    // Runs after the child walk, so folders emptied below are removed bottom-up;
                    // the starting folder itself is never removed, and a folder that still holds
                    // young files stays.
                    try { if (!sd.EnumerateFileSystemInfos().Any()) sd.Delete(); } catch { }
                }
            }
            return total;
        }

        /// <summary>
        /// Measures everything regardless of age.
        /// </summary>
        static long Size(string dir) { return Walk(dir, TimeSpan.Zero, "*", false, false); }
        /// <summary>
        /// Deletes every file older than minAge; the count Walk returns is discarded.
        /// </summary>
        static void Empty(string dir, TimeSpan minAge, bool dry) { Walk(dir, minAge, "*", true, dry); }

        /// <summary>
        /// Lazily yields the Cache, Code Cache and GPUCache paths for every browser profile; the
        /// paths may not exist, which Walk treats as 0 bytes.
        /// </summary>
        static IEnumerable<string> BrowserCacheDirs()
        {
            string[] roots = {
                Path.Combine(LocalApp, @"Google\Chrome\User Data"),
                Path.Combine(LocalApp, @"Microsoft\Edge\User Data")
            };
            foreach (string root in roots)
            {
                string[] dirs = new string[0];
                // A browser that is not installed leaves the root missing, and the listing failure
                // simply yields nothing for it.
                try { dirs = Directory.GetDirectories(root); } catch { }
                foreach (string p in dirs)
                {
                    string n = Path.GetFileName(p);
                    // Only profile folders are used: "Default" and the numbered "Profile "
                    // folders; other folders under User Data are left alone.
                    if (n != "Default" && !n.StartsWith("Profile ")) continue;
                    foreach (string sub in new[] { "Cache", "Code Cache", "GPUCache" })
                        yield return Path.Combine(p, sub);
                }
            }
        }

        /// <summary>
        /// True when any process named chrome or msedge exists.
        /// </summary>
        public static bool BrowserRunning()
        {
            return Process.GetProcessesByName("chrome").Length > 0
                || Process.GetProcessesByName("msedge").Length > 0;
        }

        // Runs a command quietly with its own timeout.
        static void RunExe(string exe, string args, int timeoutMin, bool dry)
        {
            // In dry mode the command is only written to Log.
            if (dry) { Log.Add("would run " + exe + " " + args); return; }
            try
            {
                using (var p = Process.Start(new ProcessStartInfo(exe, args) {
                    CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden }))
                    // The timeout is given in minutes; on timeout the process is not stopped, only a
                    // log line is added, so it keeps running on its own.
                    if (!p.WaitForExit(timeoutMin * 60000)) Log.Add("timeout: " + exe);
            } catch (Exception ex) { Log.Add("run failed " + exe + ": " + ex.Message); }
        }

        /// <summary>
        /// Stops or starts each named service in turn; an error on one service is logged and the
        /// loop moves on to the next.
        /// </summary>
        static void Services(string action, params string[] names)
        {
            foreach (string name in names)
            {
                try
                {
                    using (var sc = new ServiceController(name))
                    {
                        if (action == "stop" && sc.Status != ServiceControllerStatus.Stopped)
                        { sc.Stop(); sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30)); }
                        // Start only applies to a stopped service and does not wait for it to be
                        // running; any action other than "stop" or "start" does nothing.
                        if (action == "start" && sc.Status == ServiceControllerStatus.Stopped)
                            sc.Start();
                    }
                } catch (Exception ex) { Log.Add("service " + action + " " + name + ": " + ex.Message); }
            }
        }

        /// <summary>
        /// Layout passed to SHQueryRecycleBin; cbSize has to hold the struct's own size before the
        /// call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SHQUERYRBINFO { public int cbSize; public long i64Size; public long i64NumItems; }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHQueryRecycleBin(string root, ref SHQUERYRBINFO info);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHEmptyRecycleBin(IntPtr hwnd, string root, uint flags);

        static long RecycleSize()
        {
            // cbSize is filled from the marshalled size so the shell call accepts the struct.
            var q = new SHQUERYRBINFO { cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO)) };
            // A null root queries the recycle bins of all drives; any non-zero result is treated
            // as an empty bin, giving 0.
            return SHQueryRecycleBin(null, ref q) == 0 ? q.i64Size : 0;
        }

        static Color C(int r, int g, int b)
        {
            return Color.FromRgb((byte)r, (byte)g, (byte)b);
        }

        /// <summary>
        /// Builds the six cleanup categories afresh on each call; each one's Measure returns bytes
        /// and its Clean takes the dry flag.
        /// </summary>
        public static List<CleanItem> Items()
        {
            string deliveryCache = Path.Combine(WinDir, @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache");
            string wu = Path.Combine(WinDir, @"SoftwareDistribution\Download");
            string winTemp = Path.Combine(WinDir, "Temp");
            string thumbs = Path.Combine(LocalApp, @"Microsoft\Windows\Explorer");
            string userTemp = Path.GetTempPath();
            return new List<CleanItem> {
                new CleanItem { Key="temp", Glyph="\uE8B7", Tint=C(37,99,235), DefaultOn=true,
                    Measure=() => Walk(userTemp, TwoDays, "*", false, false) + Walk(winTemp, TwoDays, "*", false, false),
                    Clean=dry => { Empty(userTemp, TwoDays, dry); Empty(winTemp, TwoDays, dry); } },
                new CleanItem { Key="browser", Glyph="\uE774", Tint=C(225,29,72), DefaultOn=true,
                    Measure=() => BrowserCacheDirs().Sum(d => Size(d)),
                    Clean=dry => { if (BrowserRunning()) { Log.Add("browser running: cache skipped"); return; }
                                   // Browser cache files are removed regardless of age.
                                   foreach (string d in BrowserCacheDirs()) Empty(d, TimeSpan.Zero, dry); } },
                new CleanItem { Key="wu", Glyph="\uE895", Tint=C(22,163,74), DefaultOn=true,
                    Measure=() => Size(wu) + Size(deliveryCache),
                    Clean=dry => { if (!dry) Services("stop", "wuauserv", "bits");
                                   Empty(wu, TimeSpan.Zero, dry);
                                   if (!dry) Services("start", "wuauserv", "bits");
                                   // The delivery cache counted in Measure is not deleted by Walk;
                                   // it is cleared by this PowerShell command instead, with a
                                   // five-minute limit.
                                   RunExe("powershell.exe", "-NoProfile -NonInteractive -Command \"Delete-DeliveryOptimizationCache -Force\"", 5, dry); } },
                new CleanItem { Key="thumbs", Glyph="\uEB9F", Tint=C(147,51,234), DefaultOn=true,
                    Measure=() => Walk(thumbs, TimeSpan.Zero, "thumbcache_*.db", false, false),
                    Clean=dry => Walk(thumbs, TimeSpan.Zero, "thumbcache_*.db", true, dry) },
                new CleanItem { Key="recycle", Glyph="\uE74D", Tint=C(234,88,12), DefaultOn=false, Warn=true,
                    Measure=RecycleSize,
                    Clean=dry => { if (dry) Log.Add("would empty recycle bin"); else SHEmptyRecycleBin(IntPtr.Zero, null, 0x7); } },
                new CleanItem { Key="dism", Glyph="\uE713", Tint=C(71,85,105), DefaultOn=false,
                    Measure=() => -1,
                    Clean=dry => RunExe(Path.Combine(WinDir, @"System32\Dism.exe"), "/Online /Cleanup-Image /StartComponentCleanup", 30, dry) }
            };
        }

        /// <summary>
        /// Free space available on drive C; any failure reports 0.
        /// </summary>
        public static long FreeC()
        {
            try { return new DriveInfo("C").AvailableFreeSpace; }
            catch { return 0; }
        }

        public static void SaveLog()
        {
            // Rewrites the log file in the temp folder on every call, replacing the previous
            // contents; write errors are ignored.
            try { File.WriteAllLines(Path.Combine(Path.GetTempPath(), "tt_cleaner_log.txt"), Log, Encoding.UTF8); }
            catch { }
        }

        /// <summary>
        /// WPF needs the main thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Start in the PC's own language when we have a screen for it.
            string uil = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // The PC's UI language is used only when it has a column in T; otherwise Lang stays
            // English.
            if (Array.IndexOf(Langs, uil) >= 0) Lang = uil;
            // Flags are read in order, so a later --lang overrides an earlier one; a --lang value
            // with no screen is ignored and the next word is then read as a flag of its own.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--dry-run") Dry = true;
                else if (args[i] == "--lang" && i + 1 < args.Length && Array.IndexOf(Langs, args[i + 1]) >= 0) Lang = args[++i];
                else if (args[i] == "--shot" && i + 1 < args.Length) { Shot = args[++i]; Dry = true; }
                else if (args[i] == "--demo") Demo = true;
            }
            new Application().Run(new MainWindow());
        }
    }
}
