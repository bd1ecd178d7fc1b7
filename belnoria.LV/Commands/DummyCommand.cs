/*
 * A minimal job command that walks through the command lifecycle. Initialize stores the job
 * directory and context, and InitialState creates a State with test set to 10. Suspend and Resume
 * write and read that state as DummyCommand.xml in the job directory. Proceed waits five seconds
 * and then always throws, so it never raises a done event.
 */
using System;
using System.IO;

namespace belnoria.LV.Commands
{
    public class DummyCommand : DefaultJobCommand
    {
        public override void Suspend()
        {
            // Needs Initialize to have set Jobdirectory, and writes whatever state holds, which is
            // null before InitialState or Resume has run.
            IModule.Serializer<State>.Suspend(state, Path.Combine(Jobdirectory, xmlfilename));
            IModule.MyConsole.WriteLine("DummyCommand: Suspend");
            return;
        }
        private string fieldtxt = "あああ";
        string xmlfilename = "DummyCommand.xml";
        /// <summary>
        /// Serialized form of this command's progress, holding a single integer.
        /// </summary>
        public class State 
        {
            public int test;
            public void init()
            {
                test = 10;
            }
        }
        State state;

        public override void Initialize(string jobdirectory, IModule.CommandContext context)
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize, IModule.JobCommandEvents.EventState.Start));
            //ジョブに書かれてる内容をコマンド内にもつ
            Jobdirectory = jobdirectory;
            Context = context;
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Initialize, IModule.JobCommandEvents.EventState.End));
        }

        public override void InitialState()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.InitialState, IModule.JobCommandEvents.EventState.Start));
            //このコマンド用の状態を作成
            state = new State();
            state.init();
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandInitializedEventArgs());
        }

        public override string Name
        {
            get { return "dummyコマンド"; }
        }
        public override void Proceed()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Proceed, IModule.JobCommandEvents.EventState.Start));
            IModule.MyConsole.WriteLine("DummyCommand: Proceed");
            System.Threading.Thread.Sleep(5000);
            // Because this throw is unconditional, every run of this command ends in failure after
            // the start event.
            throw new Exception("テスト 例外が発生");
        }
        public override void Resume()
        {
            OnRaiseEvent(new IModule.JobCommandEvents.JobCommandEventArgs(IModule.EventLevel.Info, IModule.JobCommandEvents.CommandEvent.Resume, IModule.JobCommandEvents.EventState.Start));
            //ファイルをロードして、この状態から再会
            state = IModule.Serializer<State>.Resume(Path.Combine(Jobdirectory, xmlfilename));
            IModule.MyConsole.WriteLine("DummyCommand: Resume");
        }
        /// <summary>
        /// Rollback only logs, since nothing else was changed.
        /// </summary>
        public override void Roleback()
        {
            IModule.MyConsole.WriteLine("DummyCommand: Rollback");
        }
    }
}
