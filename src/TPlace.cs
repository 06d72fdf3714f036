/*
 * Reads map objects from a binary stream through a chain of constructors: TElement reads the
 * shared header, TPlace the placed-object fields and TItem the item fields. Each base constructor
 * finishes before the derived one reads, so the field order must match the stream byte for byte.
 * After loading, getPicture picks the sprite to show: the broken picture for negative HP,
 * otherwise the stored picture plus a time-based animation offset taken from tables built on first
 * use.
 */
using System;
using System.IO;
using System.Text;

namespace JalsaTor
{
    public class TElement
    {
        //private
        private short FX;

        private short FY;
        private short FZ;
        private ushort FWorldMask;

        //protected
        protected ushort FVersion;

        /// <summary>
        /// TElement never sets this; TPlace fills it from the stream.
        /// </summary>
        public short FPictureValue;

        public short X => FX;

        public short Y => FY;

        public static int PICTURE_SELECTED = 665;
        public static int PICTURE_SELECTEDBACKGROUND = 1005;

        public virtual short getPicture()
        {
            return FPictureValue;
        }

        /// <summary>
        /// Consumes 16 bytes in little-endian order: three discarded 16-bit values, then the
        /// version, X, Y, Z and the world mask.
        /// </summary>
        public TElement(BinaryReader st)
        { 
            st.ReadInt16();
            st.ReadInt16();
            st.ReadInt16();
            FVersion = st.ReadUInt16();
            FX = st.ReadInt16();
            FY = st.ReadInt16();
            FZ = st.ReadInt16();
            FWorldMask = st.ReadUInt16();
        }
    }

    public class TArea
    {
        public TArea()
        {
        }
    }

    public class TPlace : TElement
    {
        //private
        private sbyte CurseValue;

        private bool CurseIdentified;

        private bool FHidden;
        private bool MoveAble;
        private bool ManuallyVerified;
        private ushort BrokenPicture;
        private ushort WeigthValue;
        private byte AnimatedValue;
        private short Speed;
        private short MovesLeft;
        private short HP;
        private short HPMAX;
        private string OwnerUniqueidentifier;
        private ushort MoveTypeValue;
        private uint StatusValue;
        private uint ResistsValue;
        private byte HitTypeValue;
        private short[,] RoundStageValue;
        private short[,] BounceStageValue;

        private bool Animated()
        {
            return AnimatedValue != 0;
        }

        /// <summary>
        /// Recomputed on every read, so an animated place yields a different number as time passes.
        /// </summary>
        public short picture => getPicture();

        public override short getPicture()
        {
            // Only strictly negative HP counts as broken, and the broken picture gets no animation
            // offset.
            if (HP < 0)
                return (short) BrokenPicture;
            short result = base.getPicture();
            if (Animated())
                result = AnimatedPicture(result);
            return result;
        }

        /// <summary>
        /// Fills a 4x3 table on first call; after the overrides its columns read 0,1,2,1, then
        /// 1,2,1,0, then 2,1,0,1, the same up-and-back cycle started at three phases.
        /// </summary>
        private short BounceAnimateStage(short add)
        {
            if (BounceStageValue == null)
            {
                BounceStageValue = new short[4, 3];
                for (int i = 0; i <= 3; i++)
                {
                    for (int j = 0; j <= 2; j++)
                    {
                        BounceStageValue[i, j] = (short) ((i + j) % 3);
                    }
                }

                BounceStageValue[3, 0] = 1;
                BounceStageValue[1, 2] = 1;
                BounceStageValue[2, 1] = 1;
                BounceStageValue[3, 1] = 0;
                BounceStageValue[2, 2] = 0;
                BounceStageValue[3, 2] = 1;
            }

            // Ticks are 100 ns, so the row advances every 0.3 s and repeats every 1.2 s; add picks
            // the phase column.
            return BounceStageValue[((DateTime.UtcNow.Ticks / 3000000) % 4), add];
        }

        /// <summary>
        /// Same scheme with a plain 3x3 (i+j)%3 table, so each column counts 0,1,2 and wraps, one
        /// step per 0.3 s.
        /// </summary>
        private short RoundAnimateStage(short add)
        {
            if (RoundStageValue == null)
            {
                RoundStageValue = new short[3, 3];
                for (int i = 0; i <= 2; i++)
                {
                    for (int j = 0; j <= 2; j++)
                    {
                        RoundStageValue[i, j] = (short) ((i + j) % 3);
                    }
                }
            }

            return RoundStageValue[((DateTime.UtcNow.Ticks / 3000000) % 3), add];
        }

        /// <summary>
        /// AnimatedValue 1 selects the bounce table, 255 the round table, and any other value
        /// returns the input unchanged; X%3 puts places at neighbouring X out of step. Example:
        /// value 500, X 7, bounce row 2 gives column 1 entry 1, so 501.
        /// </summary>
        public short AnimatedPicture(short value)
        {
            short result = value;
            switch (AnimatedValue)
            {
                case 1:
                    result = (short) (result + BounceAnimateStage((short) (X % 3)));
                    break;
                case 255:
                    result = (short) (result + RoundAnimateStage((short) (X % 3)));
                    break;
            }

            return result;
        }

        public TPlace(BinaryReader st) : base(st)
        {
            CurseValue = st.ReadSByte();
            CurseIdentified = st.ReadBoolean();
            FPictureValue = st.ReadInt16();
            BrokenPicture = st.ReadUInt16();
            FHidden = st.ReadBoolean();
            AnimatedValue = st.ReadByte();
            MoveAble = st.ReadBoolean();
            MoveTypeValue = st.ReadUInt16();
            Speed = st.ReadInt16();
            MovesLeft = st.ReadInt16();
            HP = st.ReadInt16();
            HPMAX = st.ReadInt16();
            WeigthValue = st.ReadUInt16();
            // Values of 3000 or more are stored as exactly 3000.
            if (WeigthValue >= 3000)
                WeigthValue = 3000;
            HitTypeValue = st.ReadByte();
            ResistsValue = st.ReadUInt32();
            StatusValue = st.ReadUInt32();
            byte UpdateInformationNeed = st.ReadByte();
            // Only the value 255 marks the place as manually verified.
            ManuallyVerified = UpdateInformationNeed == 255;
            st.ReadByte();
            st.ReadByte();
            st.ReadByte();
            // The top bit of the version flags an extended record: it is stripped (32769 becomes
            // 1), then one byte replaces UpdateInformationNeed and all 60 following bytes are
            // decoded as Latin-1, so any padding stays in the owner identifier.
            if (FVersion >= 32768)
            {
                FVersion = (ushort) (FVersion - 32768);
                UpdateInformationNeed = st.ReadByte();
                byte[] buf = st.ReadBytes(60);
                OwnerUniqueidentifier = Encoding.GetEncoding("iso-8859-1").GetString(buf, 0, buf.Length);
            }
            else
            {
                // Records without the flag get an empty owner identifier rather than null.
                OwnerUniqueidentifier = "";
            }
        }
    }

    public class TItem : TPlace
    {
        //private
        private ushort ThingNumber;

        private short Condition;
        private short UseTimes;
        private short OpenCloseFirePicture;
        private bool ConditionIdentified;
        private bool UseTimesIdentified;

        private bool Opened;
        private string Happened;

        private sbyte Lock;

        /// <summary>
        /// Reads the item fields that follow the place record; the sticky byte is read but not
        /// stored.
        /// </summary>
        public TItem(BinaryReader st) : base(st)
        {
            ThingNumber = st.ReadUInt16();
            Condition = st.ReadInt16();
            UseTimes = st.ReadInt16();
            ConditionIdentified = st.ReadBoolean();
            UseTimesIdentified = st.ReadBoolean();
            byte Sticky = st.ReadByte();
            Opened = st.ReadBoolean();
            OpenCloseFirePicture = st.ReadInt16();
            Lock = st.ReadSByte();
            Happened = "";
            ushort HappenedLength = st.ReadUInt16();
            // 65531 is a marker: the real length follows as another 16-bit value, and that many
            // bytes are decoded as Latin-1.
            if (HappenedLength == 65531)
            {
                HappenedLength = st.ReadUInt16();
                byte[] buf = st.ReadBytes(HappenedLength);
                if (HappenedLength > 0)
                    Happened = Encoding.GetEncoding("iso-8859-1").GetString(buf, 0, buf.Length);
            }
            else if (HappenedLength != 0)
            {
                // Any other non-zero value is kept as its decimal text, so 42 becomes "42"; zero
                // leaves Happened empty.
                Happened = HappenedLength.ToString();
            }
        }
    }
}
