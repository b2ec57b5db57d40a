/*
 * Plain data classes for a match, its two team entries, its players and its lineup entries,
 * holding only public fields. A new ESMatchPbP always creates both H and G, and each
 * ESTeamMatchPbp starts with an empty LU list. P is not created here and stays null until
 * something assigns it.
 */
using System.Collections.Generic;

namespace ScoreSender
{
    public class ESMatchPbP
    {
        public int MID;
        public int FID;
        public int SN;
        public string ES;
        public ESTeamMatchPbp H;
        public ESTeamMatchPbp G;
        public int E;

        public ESMatchPbP()
        {
            H = new ESTeamMatchPbp();
            G = new ESTeamMatchPbp();
        }


    }

    public class ESTeamMatchPbp
    {
        public int TID;
        public string TN;
        public int FID;
        public int Pt;
        public int Sub;
        public int TO;
        public int VC;
        public List<ESLineUpPbP> LU;

        public List<ESPlayer> P;
        public ESTeamMatchPbp()
        {
            LU = new List<ESLineUpPbP>();
        }
    }

    public class ESPlayer
    {
        public string PID;
        public string PN;
        public int SN;
        public int L;
        public int P;
    }

    public class ESLineUpPbP
    {
        public int Pos;
        public int N;
        public string PID;
        public string PN;

    }
}
