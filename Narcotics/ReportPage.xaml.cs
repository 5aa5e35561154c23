/*
 * Shows a page of narcotics-awareness information inside a web view, in either English or Hindi.
 * When the page is constructed, it reads the stored language preference from the local database
 * and picks one of two hard-coded HTML documents. It then sets a platform-supplied base URL so the
 * document's relative stylesheet, script and image references can load, and makes the web view the
 * page's content. All of this happens once, in the constructor, so a language change made later
 * only shows on a newly created page. A separate handler moves the web view back through its own
 * browsing history.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Narcotics
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : ContentPage
    {
        /// <summary>
        /// Database wrapper created in the constructor. In this class it is used only for the one
        /// language query. Because it is a public field, other code holding the page can reach the
        /// same instance after construction.
        /// </summary>
        public MyDataDatabase myDataDatabase;
        /// <summary>
        /// Does all of the page's work in one pass: build the XAML, query the language, choose and
        /// assign the HTML, then install the web view. Nothing here re-runs when the page
        /// reappears. A page instance that is kept and shown again keeps the language it was built
        /// with.
        /// </summary>
        public ReportPage ()
        {
            // Must run first. It loads the XAML and assigns the generated field myweb, which the
            // last three statements of this constructor use. If it ran later, myweb would still be
            // null when the source is assigned.
            InitializeComponent();
            // A fresh wrapper is created for every page instance rather than shared. Opening and
            // setup costs therefore happen each time the page is constructed.
            myDataDatabase = new MyDataDatabase();
            // The query selects only the LanguageSelected column and has no WHERE or ORDER BY. If
            // the table holds several rows, the first one the database returns decides the
            // language. ToList materialises the results once, so the count check and the ElementAt
            // call below read the same list instead of querying twice.
            var myData = myDataDatabase.GetMyData("Select LanguageSelected from MyData").ToList();

            // Holds the inline HTML string chosen below plus the BaseUrl set afterwards. The web
            // view resolves every relative link in the string against that BaseUrl.
            HtmlWebViewSource htmlSource = new HtmlWebViewSource ();
            // English is the default, and Hindi is chosen only when the first row's value is
            // exactly "Hindi". The C# string comparison is case-sensitive and ordinal. Traced
            // cases: an empty table gives Count == 0, so English is used; "Hindi" gives Hindi;
            // "hindi", "English", an empty string or null all give English. The short-circuit ||
            // matters here: ElementAt(0) on an empty list would throw, and it is reached only when
            // Count is at least 1.
            if (myData.Count == 0 || myData.ElementAt(0).LanguageSelected != "Hindi")
            {

                // English document. It is a C# verbatim string, so each doubled quote ("") becomes
                // one literal quote in the HTML. The head links bootstrap.css, StyleSheet.css,
                // jquery.js and bootstrap.js by bare file name, and the images are referenced the
                // same way. None of these load unless the BaseUrl points at a folder holding those
                // files. The body is a Bootstrap accordion of seven panels. Each heading link's
                // href (#collapse1 to #collapse7) must match a panel div id, or that heading opens
                // nothing. data-parent="#accordion" makes opening one panel close the others. The
                // tel: links let the device's dialer open the number when tapped.
                htmlSource.Html = @"<HTML>
<head>
    <title></title>
     <link href=""bootstrap.css"" rel=""Stylesheet"" type=""text/css""/>
    <link href=""StyleSheet.css"" rel=""Stylesheet"" type=""text/css""/>
    <script src=""jquery.js""></script>
    <script src=""bootstrap.js""></script>
</head>
<body>
<hr style=""height:0px;border-top:2px solid #f00"" />
<h4 align=""center"" style=""line-height:0"">Important Information</h4>
<hr style=""height:0px;border-top:2px solid #f00"" />
<div class=""container"">
    <div class=""panel-group"" id=""accordion"">
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse1""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>De-Addiction/Re-Habilitation Centres in Landaria Pradesh</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse1"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <style>
table {
  font-family: arial, sans-serif;
  border-collapse: collapse;
  width: 100%;
}
td, th {
  border: 1px solid #dddddd;
  text-align: left;
  padding: 8px;
}
</style>
</head>
<table>
  <tr>
    <th>Sr. No</th>
    <th>Name of the Re-habilitation centre</th>
    <th>Name of the Doctor</th>
    <th>Contact No. of the doctor</th>
  </tr>
  <tr>
    <td>1</td>
    <td>IGMC, Shimla, Psychiatry Department</td>
    <td>Dr. Arun Mehta</td>
    <td><a href=""tel:+911770000000"">0177-0000000</a> , <a href=""tel:+919000000001"">90000-00001</a> , <a href=""tel:+919000000002"">90000-00002</a></td>
  </tr>
  <tr>
    <td>2</td>
    <td>Tanda Medical College, Kangra.</td>
    <td>Dr. Vikas Sharma</td>
    <td><a href=""tel:+919000000003"">90000-00003</a></td>
  </tr>
</table>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse2""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>Harmful Effects of Drugs</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse2"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Infectious
                    Diseases &amp; Impaired health HIV/AIDS.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Absence
                    from School/College.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Loss
                    of job/income.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Possible
                    death due to frustration or ill Health.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Commission
                    of crimes like theft, rape, murder, corruption etc.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Money
                    laundering and Narco-terrorism.</FONT></FONT></P>
                    </UL>
                    <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%"">
     
                    <IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_36e2c44.png"" NAME=""Picture 1"" ALIGN=BOTTOM WIDTH=207 HEIGHT=144 BORDER=0>
                            
                    <IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_31a8a237.png"" NAME=""Picture 2"" ALIGN=BOTTOM WIDTH=200 HEIGHT=142 BORDER=0></P>
                    <P CLASS=""western"" STYLE=""margin-bottom: 0in; line-height: 100%""><BR>
                    </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse3""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>Identifying
                a Drug User</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse3"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Sudden
                    change of mood/temper.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Lack
                    of appetite.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Bouts
                    of drowsiness or sleeplessness.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Unsteady
                    goit.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Nausea
                    and body pain.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Spending
                    long hours in toilet.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Telling
                    lies.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Losing
                    interest in job or in extra-curricular activities.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Increasing
                    demand for money/stealing.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Keeping
                    tablets, capsules, scorched tinfoil, cigarettes, syringes etc.</FONT></FONT></P>
                    </UL>
                    <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%"">
                        
                    <IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_5c39d959.png"" NAME=""Picture 3"" ALIGN=BOTTOM WIDTH=209 HEIGHT=146 BORDER=0>
                            
                    <IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_9345c8d0.png"" NAME=""Picture 4"" ALIGN=BOTTOM WIDTH=206 HEIGHT=146 BORDER=0></P>
                    <P CLASS=""western"" STYLE=""margin-bottom: 0in; line-height: 100%""><BR>
                    </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse4""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>Advice for Parents</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse4"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Caring
                    for your children, spending time with them.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Keep
                    an interest in child’s activities &amp; his friends.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Talk
                    to them and trust them, find out the root cause of worries of your
                    child, encourage children to admit their drug habit.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Share
                    with spouse.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Consult
                    with doctor and help your child to overcome from drug addiction
                    through treatment and counselling.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Set
                    an example by not abusing drug yourself.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4> You can also call Toll Free “NASHA NIVARAN” helpline number 1908 for more details.</FONT></FONT></P>
                </UL>
                <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%""><BR>
                </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse5""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>Advice for Students</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse5"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Always
                    resist peer pressure. Always say “No” to drugs.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Drugs
                    are not “Cool”. Decide yourself.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Girl
                    Students should be cautions while taking drinks containing “Date
                    rape drugs” like Rohypnol at rave parties etc.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Report
                    drug abuse or trafficking to your school/college Principal or
                    Police.</FONT></FONT></P>
                </UL>
                <P ALIGN=JUSTIFY STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%"">
                <BR>
                </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse6""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>Advice for Teachers</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse6"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Check
                    vendors and hawkers around the school/college.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Sudden
                    drop in performance should arouse suspicion.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Random
                    checks in hostel rooms.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Dissemination
                    of information on drugs.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Organize
                    events periodically to keep the campaign against drug abuse alive
                    like observance of “International day” against drug abuse and
                    illicit trafficking” on 26</FONT></FONT><SUP><FONT FACE=""Verdana, serif""><FONT SIZE=2>th</FONT></FONT></SUP><FONT FACE=""Verdana, serif""><FONT SIZE=4>
                    June every year.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4> You can also call Toll Free “NASHA NIVARAN” helpline number 1908 for more details.</FONT></FONT></P>
                </UL>
                <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%""><BR>
                </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse7""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>Major Facts About Narcotics Law</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse7"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Possession of Narcotic Drugs and psychotropic substance even in small quantity for personal use in an offence.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Cultivation of narcotic crops (opium, cannabis etc) without permission in an offence.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>To allow your premises to store, sell or consume illegal drugs is an offence.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Illicit manufacture, sale, purchase and transportation of narcotic drugs is an offence.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Trafficking of drugs such as Heroin, Charas & Cocaine etc in commercial quantity is non-bail able offence and can lead to imprisonment up to 20 years and fine up to Rs. 2 Lakh.</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>Death penalty can be imposed for repeat offenders.</FONT></FONT></P>    
                </UL>
                <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%""><BR>
                </P>
                </div>
            </div>
        </div>
    </div>
</div>
</body>
</HTML>";
            }
            else
            {


                // Hindi document with the same layout as the English one. It uses the same
                // accordion id, the same collapse1 to collapse7 ids and href targets, and the same
                // asset and image file names. A change to the panel structure or to a bundled file
                // name therefore has to be made in both strings to keep the two languages working
                // alike. Only the visible text differs, and the number of list items in some
                // panels is not the same in both languages.
                htmlSource.Html = @"<HTML>
<head>
    <title></title>
     <link href=""bootstrap.css"" rel=""Stylesheet"" type=""text/css""/>
    <link href=""StyleSheet.css"" rel=""Stylesheet"" type=""text/css""/>
    <script src=""jquery.js""></script>
    <script src=""bootstrap.js""></script>
</head>
<body>
<hr style=""height:0px;border-top:2px solid #f00"" />
<h4 align=""center"" style=""line-height:0"">महत्वपूर्ण जानकारी</h4>
<hr style=""height:0px;border-top:2px solid #f00"" />
<div class=""container"">
    <div class=""panel-group"" id=""accordion"">
<div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse1""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>हिमाचल प्रदेश में नशामुक्ति / पुनर्वास केंद्र</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse1"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <style>
table {
  font-family: arial, sans-serif;
  border-collapse: collapse;
  width: 100%;
}
td, th {
  border: 1px solid #dddddd;
  text-align: left;
  padding: 8px;
}
</style>
</head>
<table>
  <tr>
    <th>अ. क्र.</th>
    <th>पुनर्वास केंद्र का नाम</th>
    <th>डॉक्टर का नाम</th>
    <th>डॉक्टर से संपर्क करें</th>
  </tr>
  <tr>
    <td>1</td>
    <td>आईजीएमसी, शिमला, मनोरोग विभाग</td>
    <td>डॉ. अरुण मेहता</td>
    <td><a href=""tel:+911770000000"">0177-0000000</a> , <a href=""tel:+919000000001"">90000-00001</a> , <a href=""tel:+919000000002"">90000-00002</a></td>
  </tr>
  <tr>
    <td>2</td>
    <td>टांडा मेडिकल कॉलेज, कांगड़ा</td>
    <td>डॉ. विकास शर्मा</td>
    <td><a href=""tel:+919000000003"">9000000003</a></td>
  </tr>
</table>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse2""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>मादक पदार्थों के सेवन से होने वाले दुष्प्रभाव</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse2"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>संक्रामक रोग होना तथा स्वास्थ्य का बिगड़ना।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>एच.आई.वी/ऐड्स जैसे प्राणघातक रोग होने का खतरा।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>स्कूल/कॉलेज में अनुपस्थिति तथा पढाई में मन न लगना|</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>नौकरी / आमदनी का नुक्सान होना |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>निराशा एवं बीमारी के कारण आत्महत्या करना या मृत्यु होना |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>नैतिक पतन होना |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>अपराधिक प्रवृति बढ़ने से हत्या ,बलात्कार जैसे अपराध करना |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>अवैध पैसों व नशीले पदार्थों का लेन देन करना |</FONT></FONT></P>
                    </UL>
                    <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%"">
                    <IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_36e2c44.png"" NAME=""Picture 1"" ALIGN=BOTTOM WIDTH=207 HEIGHT=144 BORDER=0>
                            
                    <IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_31a8a237.png"" NAME=""Picture 2"" ALIGN=BOTTOM WIDTH=200 HEIGHT=142 BORDER=0></P>
                    
                    <P CLASS=""western"" STYLE=""margin-bottom: 0in; line-height: 100%""><BR>
                    </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse3""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>नशा करने वाले बच्चों के लक्षण</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse3"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बहुत ज्यादा चुईंगम या टॉफ़ी खाना ।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>आंखें लाल व छोटी रहना, चेहरे पर पीलापन या आंखों के नीचे गड़ढे पड़ना तथा गुस्सा ज्यादा करना।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>वज़न एकाएक कम होना तथा उसका काम में मन न लगना और भूख भी कम होना।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>हाथ पैरों में कंपकंपी होना, सिर चकराना या फिर आवाज़ में लड़खड़ाहट होना।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>अकेला रहना तथा चिड़चिड़ापन बढ़ना और अपना ज्यादा समय शौचालय में बिताना।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>ज्यादा पैसों की मांग या ज्यादा खर्च करना तथा झूठ बोलना।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>जेब से बीड़ी, सिगरेट, माचिस या लाईटर मिलना।</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बैग, जेब या मेज से गोलियां, सिरिन्ज रोलिंग पेपर, चम्मच, ऑय कूल ड्रॉप्स या एलुमिनियम फोइल पेपर का मिलना।</FONT></FONT></P>
                
                    </UL>
                    <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%"">
<IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_5c39d959.png"" NAME=""Picture 3"" ALIGN=BOTTOM WIDTH=209 HEIGHT=146 BORDER=0>
                            
                    <IMG SRC=""State_narcotics_Crime_Control_State_CID_Shimla_html_9345c8d0.png"" NAME=""Picture 4"" ALIGN=BOTTOM WIDTH=206 HEIGHT=146 BORDER=0></P>

                    <P CLASS=""western"" STYLE=""margin-bottom: 0in; line-height: 100%""><BR>
                    </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse4""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>अभिभावकों के ध्यान देने योग्य बातें</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse4"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बच्चों के साथ उनकी देखभाल करने के लिए ज्यादा से ज्यादा समय बिताएं |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बच्चों व उनके दोस्तों की गतिविधियों पर पूरा ध्यान रखें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बच्चों के साथ ज्यादा से ज्यादा बात करें और उनकी परेशानियों का हल ढूंढें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बच्चों से उनकी परेशानियों के बारे में विचार विमर्श करें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>चिकित्सक से भी सलाह लें की किस तरह बच्चों को इस आदत से छुटकारा दिलाया जाये |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बच्चों को नशे की आदत छोड़ने के लिए प्रोत्साहित करें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>आप टोल फ्री 'नशा निवारन' हेल्पलाइन नंबर 1908 पर भी कॉल कर सकते हैं</FONT></FONT></P>

                </UL>
                <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%""><BR>
                </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse5""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>विद्यार्थियों को ध्यान देने योग्य बातें</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse5"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>नशे को हमेशा ना कहें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>साथियों के दवाब में ना आयें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>लड़कियों को पार्टियों में खाने पीने की चीज़ों के बारे में ध्यान रखना चाहिए कि कहीं उनमें नशीली चीज़ों की मिलावट तो नहीं </FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>मादक पदार्थों की तस्करी के बारे में अपने शिक्षकों या पुलिस को तुरंत सूचित करें |</FONT></FONT></P>
                </UL>
                <P ALIGN=JUSTIFY STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%"">
                <BR>
                </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse6""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>अध्यापक /अभिभावक क्या करें</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse6"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>प्रदर्शन में अचानक गिरावट आने के कारणों का पता लगायें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बच्चों के कमरों का आकस्मिक निरिक्षण करें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>स्कूल /कॉलेज के आसपास फेरिवालों और अन्य सामान बेचने वालों की जाँच करें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>ड्रग्स के दुष्परिणामों का प्रचार प्रसार करें |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>हर वर्ष २६ जून को मनाये जाने वल्ले “ मादक पदार्थों के नुक्सान एवं उनकी तस्करी के विरुद्ध अंतर्राष्ट्रीय दिवस “ जैसे कार्यक्रम नियमित आयोजित करतें रहें |</FONT></FONT><SUP><FONT FACE=""Verdana, serif""><FONT SIZE=2></FONT></FONT></SUP><FONT FACE=""Verdana, serif""><FONT SIZE=2>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>आप टोल फ्री 'नशा निवारन' हेल्पलाइन नंबर 1908 पर भी कॉल कर सकते हैं</FONT></FONT></P>
                    </FONT></FONT></P>
                </UL>
                <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%""><BR>
                </P>
                </div>
            </div>
        </div>
        <div class=""panel panel-default"">
            <div class=""panel-heading"">
                <h4 class=""panel-title"">
                    <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapse7""
                       style=""display:inline-block;width: 100%;""><P CLASS=""western"" STYLE=""margin-bottom: 0.11in""; line-height: 100%""><FONT COLOR=""#1f4e79""><FONT FACE=""Verdana, serif""><B>
नारकोटिक्स कानून के बारे में प्रमुख तथ्य</B></FONT></FONT></a>
                </h4>
            </div>
            <div id=""collapse7"" class=""panel-collapse collapse"">
                <div class=""panel-body"">
                    <UL>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>धारा 27 के तहत मादक पदार्थों का सेवन यहाँ तक कि कम से कम मात्रा में निजी इस्तेमाल करना भी अपराध है|</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>बिना अनुमति के मादक पदार्थों (अफीम /भांग ) की खेती करना भी धारा 8/18/20 के अनुसार अपराध है |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>मादक पदार्थो को अपने गोदाम में बेचना और इस्तेमाल करना भी धारा 25 के तहत अपराध है |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>मादक पदार्थो का गैर कानूनी क्रय विक्रय करना,कहीं भी लाना ले जाना धारा 21/23  के तहत अपराध है |</FONT></FONT></P>
                    <LI><P ALIGN=JUSTIFY STYLE=""margin-bottom: 0in; line-height: 100%""><FONT FACE=""Verdana, serif""><FONT SIZE=4>मादक पदार्थों जैसे की हेरोइन ,चरस ,कोकीन इत्यादि अधिक मात्रा में ले जाना गैर जमानती अपराध है जिस में 20 साल जेल तथा 2 लाख रुपए तक का जुर्माना हो सकता है |</FONT></FONT></P>
                    
                </UL>
                <P STYLE=""margin-left: 0.5in; margin-bottom: 0in; line-height: 100%""><BR>
                </P>
                </div>
            </div>
        </div>
    </div>
</div>
</body>
</HTML>";

            }

            // The base URL comes from whichever IBaseUrl implementation the running platform
            // registers with DependencyService. Each platform can thus point at the location where
            // it ships the CSS, JS and image files. If no implementation is registered,
            // DependencyService.Get returns null, and calling Get on it throws a
            // NullReferenceException during page construction.
            htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            // The source is assigned only after both Html and BaseUrl are set. The web view
            // therefore receives a complete source, with relative links already resolvable, when
            // the page loads.
            myweb.Source = htmlSource;
            // Makes the web view the page's sole content, replacing whatever root element the XAML
            // had set. Any other controls declared in the XAML alongside it are no longer shown.
            Content = myweb;
        }
        /// <summary>
        /// Has the standard EventHandler signature, so it can be attached to any plain event. This
        /// class does not subscribe it itself, so it runs only if it is attached elsewhere, for
        /// example from the XAML markup.
        /// </summary>
        void Handle_GoBackRequested(object sender, EventArgs e)
        {
            // Steps back in the web view's own navigation history, such as returning from a page
            // reached by a link inside the HTML. It does not pop the app's page navigation stack.
            // It calls GoBack directly without checking CanGoBack first.
            myweb.GoBack();
        }
    }
}
