using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Anwesenheitsprüfung.Windows;
using Anwesenheitsprüfung.Controller;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace Anwesenheitsprüfung.Model
{
    /// <summary>
    /// Die Klasse  stellt Datencontainer für die Klausur.
    /// </summary>
    [DataContract]
    public class Exam : IStudentObserver, IExamObserver
    {
        /// <summary>
        /// Observers that save or refresh when the exam changes; a HashSet keeps the same listener
        /// from being added twice.
        /// </summary>
        private HashSet<IExamObserver> listeners;

        private DateTime datum;
        private string modulname;
        private string modulnummer;
        private string pruefer;
        private string semester;
        private string termin;

        private Dictionary<String, Student> studenten;

        /// <summary>
        /// Datum der Klausur
        /// </summary>

        [DataMember]
        public DateTime Datum {
            get { 
                return datum; 
            } 
            set { 
                datum = value; 
                notifyListeners(); 
            } 
        }

        [DataMember]
        public string Modulname {
            get { 
                return modulname; 
            } 
            set { 
                modulname = value; 
                notifyListeners(); 
            } 
        }

        [DataMember]
        public string Modulnummer {
            get { 
                return modulnummer; 
            } 
            set { 
                modulnummer = value; 
                notifyListeners(); 
            } 
        }

        [DataMember]
        public string Pruefer {
            get { 
                return pruefer; 
            } 
            set { 
                pruefer = value; 
                notifyListeners(); 
            } 
        }

        [DataMember]
        public string Semester {
            get { 
                return semester; 
            } 
            set { 
                semester = value; 
                notifyListeners(); 
            } 
        }


        [DataMember]
        public string Termin {
            get { 
                return termin; 
            } 
            set { 
                termin = value; 
                notifyListeners(); 
            } 
        }

        /// <summary>
        /// Gives header fields by the keys in Tokens; "datum" returns the date, and an unknown key
        /// throws.
        /// </summary>
        public String this[string s]
        {
            get
            {
                switch (s) {
                    case "datum":
                        return Datum.ToShortDateString();
                    case "modulname":
                        return Modulname;
                    case "modulnummer":
                        return Modulnummer;
                    case "pruefer":
                        return Pruefer;
                    case "semester":
                        return Semester;
                    case "termin":
                        return Termin;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
        }

       
        /// <summary>
        /// Ein Dictionary das die Studenten mit ihrer Matrikelnummer zuordnet.
        /// </summary>
        [DataMember]
        public Dictionary<string, Student> Studenten {
            get {
                return studenten;
            } 
            set {
                studenten = value;
            } 
        }

        private static Exam instance;
        /// <summary>
        /// Null until Load has run; every other class reaches the exam through this property.
        /// </summary>
        public static Exam Instance { get { return instance; } }

        /// <summary>
        /// Diese Methode gibt für eine gegebene Matrikelnummer einen <Student>.
        /// 
        /// Fehlt diese Matrikelnummer: Liefert die Methode null zurück.
        /// </summary>
        /// <param name="matrikelnummer">Eine gegebene Matrikelnummer </param>
        /// <returns>Zur Matrikelnummer zugehöriger <Student>. Fehlt die Matrikelnummer: Liefert die Methode null zurück.</returns>
        public Student GetStudent(string matrikelnummer) {
            // A missing key gives null rather than an exception; a null key also ends up in the
            // catch and returns null.
            try {
                return studenten[matrikelnummer];

            } catch {
                return null;
            }
        }

        /// <summary>
        /// Die Methode wandelt das <Exam>-Dictionary in eine Liste um, die sortiert ist.
        /// Diese kann als Datengrundlage für die Anzeigedesign-Schicht dienen.
        /// </summary>
        /// <returns>Eine <List> von Key-Value-Pares sweiejweils die Matrikelnummer als Feld <Key> und den 
        /// zugehörigen Student als Feld <Value> enthalten.</returns>
        public List<KeyValuePair<string, Student>> StudentenList {
            get {
                var list = studenten.ToList();
                list.Sort((a, b) => a.Key.CompareTo(b.Key));
                return list;
            }
        }

        public List<string> SortedMatrikelnummern {
            get {
                var list = studenten.Keys.ToList();
                list.Sort((a, b) => a.CompareTo(b));
                return list;
            }
        }

        public bool StudentExists(string matrikelnummer) {
            return studenten.ContainsKey(matrikelnummer);
        }

        public int TotalStudentCount {
            get
            {
                return studenten.Count;
            }
        }

        /// <summary>
        /// AttendantStudentCount and NotSignedInStudentCount each sort and scan the whole list on
        /// every read.
        /// </summary>
        public int AttendantStudentCount
        {
            get
            {
                return CountStudents(s => s.Attendant);
            }
        }

        public int NotSignedInStudentCount
        {
            get {
                return CountStudents(s => !s.SignedIn);
            }
        }

        public int NotAttendantStudentCount
        {
            get
            {
                // Counts registered students who are missing and also students who are not
                // registered; it is not the same as NotSignedInStudentCount.
                return TotalStudentCount - AttendantStudentCount;
            }
        }

        public DateTime EarliestScan
        {
            get
            {
                try
                {
                    // First throws on an empty list, so with no attending students the exam date
                    // is returned.
                    var kvp = SortedStudentListByDate.First();
                    return kvp.Value.ScanDate;
                }
                catch
                {
                    return Datum;
                }
            }
        }

        public DateTime LastScan
        {
            get
            {
                try
                {
                    var kvp = SortedStudentListByDate.Last();
                    return kvp.Value.ScanDate;
                }
                catch
                {
                    return Datum;
                }
            }
        }

        private List<KeyValuePair<string, Student>> SortedStudentListByDate
        {
            get
            {
                return StudentenList
                    .Where((e) => e.Value.Attendant)
                    .OrderBy((e) => e.Value.ScanDate)
                    .ToList();
            }
        }

        /// <summary>
        /// Fügt einen neuen <Student> in das <Exam>-Dictionary ein, wobei der Schlüssel die Matrkelnummer ist.
        /// 
        /// Falls der Student bereits existiert, wird dieser überschrieben.
        /// </summary>
        /// <param name="matrikelnummer">Matrikelnummer des neuen <studenten> und Schlüssel im <Exam>-Dictionary.</param>
        /// <param name="student">Eintrag im <Exam>-Dictionary, der unter dem Schlüssel hinterlegt werden soll.</param>
        /// <returns>
        /// Der Rückgabewert ist vom Typ boolean und dient hauptsächlich für die Event-Verarbeitung im
        /// Inputmaske-GUI. <true> wird zurückgeliefert, falls der Student wirklich ins <Exam>-Dictionary eingetragen wurde,
        /// <false> falls der Nutzer das Überschreiben des Eintrags abgebrochen hat.
        /// </returns>
        public bool AddStudent(String matrikelnummer, Student student)
        {
            // Relies on DialogWindow.Show in YesNoCancel mode running the callback before it
            // returns; otherwise stop stays true and the student is never stored.
            bool stop = false;
            if (studenten.ContainsKey(matrikelnummer))
            {
                stop = true;
                DialogWindow.Show("Die Matrikelnummer exisitiert bereits. Soll der Eintrag überschrieben werden?", DialogWindowMode.YesNoCancel, (res) =>
                {
                    if (res == DialogWindowResult.Yes)
                    {
                        stop = false;
                    }
                });
            }

            if (!stop)
            {
                // The exam must observe each student so that changes to a student pass on to the
                // exam listeners, and through them to the autosave.
                student.RegisterObserver(this);

                // The old entry is removed first because Dictionary.Add throws on a duplicate key.
                if (studenten.ContainsKey(matrikelnummer)) studenten.Remove(matrikelnummer);
                studenten.Add(matrikelnummer, student);
                LastStudentRegister.LastStudent = matrikelnummer;
                notifyListeners();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fragt den Nutzer, ob der Student wirklich entfernt werden soll.
        /// </summary>
        /// <param name="Matrikelnummer">Die Matrikelnummer des Students, der gelöscht werden soll.</param>
        /// <returns>Gibt <true> zurück, falls der Student gelöscht wird und <false> falls das Löschen abgebrochen wird.</returns>
        public bool DeleteStudent(String Matrikelnummer)
        {
            bool result = false;

            // Likewise expects the callback to run before Show returns; otherwise result stays
            // false even after a delete.
            DialogWindow.Show("Soll der Student unwiederruflich aus der Liste entfernt werden?", DialogWindowMode.YesNoCancel, (res) =>
            {
                if(res.Equals(DialogWindowResult.Yes))
                {
                    studenten.Remove(Matrikelnummer);
                    notifyListeners();
                    result = true;
                }
            });


            return result;
        }
        /// <summary>
        /// Die Methode setzt die Liste der Studenten zurück.
        /// </summary>
        public void Reset()
        {
            // The dictionary is replaced before the setters run, so the save each setter sets off
            // writes the empty list.
            studenten = new Dictionary<string, Student>();

            Datum = DateTime.Now;
            Modulname = "";
            Modulnummer = "";
            Pruefer = "";
            Semester = "";
            Termin = "";
        }

        /// <summary>
        /// Die Methode markiert den Student <Student> aus dem Dictionary <Exam> als Anwesend.
        /// 
		/// Ist der Student bereits als anwesend markiert, erscheint ein Hinweis als <DialogWindow>.
        /// </summary>
        /// <param name="matrikelnummer">Schlüssel des Students im <Exam> Dictionary.</param>
        public void MarkStudentAsAttendent(string matrikelnummer)
        {
            // Throws KeyNotFoundException for an unknown number, so callers have to check
            // StudentExists first.
            Student student = studenten[matrikelnummer];
            // ScanDate is set even on a repeat scan, so scanning twice moves the student's time,
            // and with it LastScan.
            student.ScanDate = DateTime.Now;

            if (student.Attendant)
            {
                DialogWindow.Show("Achtung: Der Student " + matrikelnummer + " (" + student.LastName + ") wurde bereits als anwesend makiert.", DialogWindowMode.Ok);
            }

            // Saving here depends on the Student setters telling their observer; this method does
            // not call notifyListeners itself.
            student.Attendant = true;
            LastStudentRegister.LastStudent = matrikelnummer;
        }


        private int CountStudents(Predicate<Student> p)
        {
            int result = 0;
            foreach (var pair in StudentenList)
            {
                if (p(pair.Value) == true) result++;
            }
            return result;
        }

        public void registerExamListener(IExamObserver listener)
        {
            if (listeners == null) {
                listeners = new HashSet<IExamObserver>();
            }
            listeners.Add(listener);
            // Notifying at once means registering the exam as its own listener saves right away.
            listener.Notify();
        }

        public void removeExamListener(IExamObserver listener) {
            // Throws NullReferenceException if no listener has ever been added, because the set is
            // created lazily.
            listeners.Remove(listener);
        }

        public string GenerateFileName() {
            return Modulname + "_" + Modulnummer + "_" + Pruefer + "_" + Semester + "_" + Termin;
        }

        private void notifyListeners() {
            if (listeners != null) {
                foreach (IExamObserver observer in listeners) {
                    if (observer != null) {
                        observer.Notify();
                    } else {
                        // The set is changed while the foreach runs over it, which throws
                        // InvalidOperationException; this branch is reached only if a null was
                        // added.
                        removeExamListener(observer);
                    }
                }

            }
        }
        public static string[] Tokens
        {
            get
            {
                return new string[] { "modulnummer", "modulname", "datum", "pruefer", "semester", "termin" };
            }
        }

        public string GetInformation()
        {
            return Modulname + " (" + Modulnummer + ") - Prüfer: " + Pruefer + " - Semester: " + Semester + " - Termin: " + Termin;
        }

        /// <summary>
        /// Die Methode überschreibt die <toString>-Methode, um das Debugging zu vereinfachen.
        /// </summary>
        /// <returns>Einen String zurück, der die progammiertechnischen Details des <Exam> Objekts beschreibt.</returns>
        public override String ToString()
        {
            String s = "Exam{\n\tdatum = " + Datum.Date + "\n\tmodulname = " + Modulname + "\n\tmodulNummer = " + Modulnummer + "\n\tpruefer = " + Pruefer + "\n\ttermin = " + Termin + "\n\tstudenten = [";

            foreach (KeyValuePair<string, Student> kvp in studenten)
            {
                s += kvp.ToString() + "\n\n";
            }

            s += "]\n}";

            return s;
        }


        public static string AutoSaveFileName {
            get {
                return "autosave.xml";
            }
        }

        public static void Load() {
            Console.Write("[" + typeof(Exam).Name + "] " + "Start loading Exam...");
            Exam result = null;

            // The fixed name means one autosave file per save folder, and each save overwrites it.
            string savepath = Settings.SaveFilePath + @"\" + AutoSaveFileName;
            TextReader reader = null;

            try {
                DataContractSerializer serializer = new DataContractSerializer(typeof(Exam));
                reader = new StreamReader(savepath);
                XmlTextReader xmlReader = new XmlTextReader(reader);
                // DTDs are refused and external resolution is turned off, so the file cannot pull
                // in outside entities.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlReader.XmlResolver = null;
                Exam loadedObject = (Exam)serializer.ReadObject(xmlReader);
                result = loadedObject;

                // Observer links are not part of the contract, so after deserialising they must be
                // set up again, or scans would not save.
                foreach (KeyValuePair<string, Student> kvp in result.studenten) {
                    kvp.Value.RegisterObserver(result);
                }
                
            }
            catch (Exception e) {
                Console.WriteLine("[" + typeof(Exam).Name + "] Kontrollierter Fehler beim Laden: " + e.Message);
                // A missing file gives a fresh, empty exam; a file that is there but can't be read
                // is not saved over, so the error goes on to the caller.
                if (reader != null) reader.Close();
                if (File.Exists(savepath)) throw;
                result = new Exam();
                result.Reset();
            }

            if (reader != null) {
                reader.Close();
            }

            Console.WriteLine("[" + typeof(Exam).Name + "] Done!");
            // Adding the listener calls save at once, so a fallback exam is written straight away.
            result.registerExamListener(result);
            instance = result;
        }

        private void save() {
            Console.WriteLine("[" + this.GetType().Name + "] " + "save() started...");
            TextWriter writer = null;

            string savepath = Settings.SaveFilePath + @"\" + AutoSaveFileName;

            try {
                DataContractSerializer serializer = new DataContractSerializer(typeof(Exam));
                // append false truncates the file, so a failure partway through leaves an
                // incomplete file that Load then rejects.
                writer = new StreamWriter(savepath, false);
                XmlTextWriter xmlWriter = new XmlTextWriter(writer);
                xmlWriter.Formatting = Formatting.Indented;
                serializer.WriteObject(xmlWriter, this);
                xmlWriter.Flush();
                
            }
            catch (Exception e) {
                MessageBox.Show("[" + typeof(Exam).Name + "] " + "Fehler beim Speichern der Examsdaten: " + e.Message + "\nPfad: " + savepath);
            }

            if (writer != null) {
                writer.Close();
            }

            Console.WriteLine("[" + this.GetType().Name + "] " + "save() done!");
        }

        /// <summary>
        /// Any change to a student is passed on as an exam change, which leads to a save.
        /// </summary>
        public void Notify(Student sender) {
            notifyListeners();
        }

        /// <summary>
        /// As its own IExamObserver, the exam answers every change notice by saving the whole exam.
        /// </summary>
        public void Notify() {
            save();
        }
    }
}
