/**
 * @ingroup framework
 * @file    MAnimation.cs
 * @brief   애니메이션 처리를 위한 헬퍼 클래스.
 * @date    2013-08-29
 * @version 1.0
 */

namespace JalvoVan.Framework
{
    /**
     * @addtogroup framework
     * @{
     */

    /**
     * @brief 애니메이션 처리를 위한 헬퍼 클래스.
     * 
     * 이 클래스는 AppWindow.invaldateRect() 대신 애니메이션 효과를 구현하는 응용프로그램을 위해서 존재한다.
     * 이 클래스는 일종의 Timer로 표준 시간 간격대로 AppWindow.invalidateRect()를 호출한다.
     */
    public class MAnimation : JHandlerCallback
    {
        /**
         * @brief 기본 FPS를 정의한다.
         */
        public static long FRAME_RATE = 60;

        /**
         * @brief 애니메이션 콜백 인터페이스
         */
        public interface Callback
        {
            /** 애니메이션이 시작된 후 첫 프린 변경이 일어나기 전에 호출된다. */
            void onStartAnimation(MAnimation a);
            /** 애니메이션이 종료된 직후 호출된다. */
            void onEndAnimation(MAnimation a);
            /** 애니메이션의 변경이 발생할 때 호출된다. */
            void onFrame(MAnimation a);
        }

        /// <summary>
        /// Computed once when the class is initialised, by integer division: 1000 / 60 gives 16 ms,
        /// so later changes to FRAME_RATE do not alter the interval.
        /// </summary>
        private static long mFrameTicks = (1000 / FRAME_RATE);

        private Callback mCallback;
        private bool mPlaying;
        private JHandler mHandler;
        private long mTicks; 

        /** 현재 객체를 생성한다. */
        public MAnimation(Callback cb)
        {
            mHandler = new JHandler(this);
            mCallback = cb;
            mPlaying = false;
        }

        /** 애니메이션을 시작한다. */
        public void Start()
        {
            mPlaying = true;
            mCallback.onStartAnimation(this);
            mTicks = JSystem.currentTimeMillis();
            // A zero delay schedules the first frame at once; onStartAnimation has already run, so
            // it always precedes the first onFrame.
            mHandler.sendEmptyMessageDelayed(0, 0);
        }

        /** 애니메이션을 종료한다. */
        public void Stop()
        {
            // Only clears the flag; onEndAnimation fires when the next scheduled message reaches
            // handleMessage.
            mPlaying = false;
        }

        public void handleMessage(JMessage msg)
        {
            if (!mPlaying)
            {
                mCallback.onEndAnimation(this);
                return;
            }
            mCallback.onFrame(this);
            long time = JSystem.currentTimeMillis();
            // Waits out the rest of the frame interval: if 5 ms have passed since the last frame,
            // diff is 16 - 5 = 11 ms.
            long diff = mFrameTicks - (time - mTicks);
            if (mHandler.sendEmptyMessageDelayed(0, diff))
            {
                Stop();
            }
            // The time is read after onFrame returns, so the callback's own duration counts
            // against the next wait.
            mTicks = time;
        }
    }
        
    /**
     * @}
     */
}
