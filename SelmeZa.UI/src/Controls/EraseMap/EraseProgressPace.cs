using System;

namespace SelmeZa.UI.Controls.EraseMap;

/// Темп заполнения полосы поэлемента между присылаемыми прогрессами: как быстро долг догоняет истину. Интервал
/// между прогрессами неровный, поэтому это не среднее за период, а «за сколько приходит один прогресс»,
/// взвешенное к последним: полоса между прогрессами забегает вперёд не дальше доли последнего шага и не бежит
/// впереди числа на скачках.
public sealed class EraseProgressPace
{
    /// Интервал, с которого начинаем, пока не замерен ни один промежуток между прогрессами.
    private const double INITIAL_INTERVAL_SECONDS = 2.0;

    /// Нижняя граница интервала: от короткого темп стал бы жадным, и полоса наполнялась бы ещё до полного решения.
    private const double MIN_INTERVAL_SECONDS = 0.5;

    /// Доля последнего шага, на которую полоса может забегать вперёд в одиночку — не на весь шаг.
    private const double STEP_SHARE = 0.9;

    /// Доля накопленного интервала, которая сохраняется при новом прогрессе: резкий скачок меняет темп ПЛАВНО
    /// и никогда не обваливает его до последней езды.
    private const double INTERVAL_KEEP = 0.6;

    /// Интервал прогрессов: накопленный, но не короче нижней границы.
    private double Interval => Math.Max(MIN_INTERVAL_SECONDS, _averageInterval);
    private double _averageInterval = INITIAL_INTERVAL_SECONDS;
    private double _lastReport;
    private double _step;
    private bool _hasReport;
    private bool _hasInterval;

    public void Report(double now, double step)
    {
        // A zero or negative step still refreshes the report time but leaves the pace and the step
        // untouched.
        if (step > 0)
        {
            if (_hasReport)
            {
                // Clamped at zero so a clock that steps backwards cannot feed a negative gap into
                // the average.
                var gap = Math.Max(0, now - _lastReport);
                // The first measured gap replaces the initial guess outright; later gaps blend in
                // at 40%, e.g. 2.0 s kept at 0.6 plus a 1.0 s gap gives 1.6 s.
                _averageInterval = _hasInterval
                    ? _averageInterval * INTERVAL_KEEP + gap * (1 - INTERVAL_KEEP)
                    : gap;
                _hasInterval = true;
            }

            _step = step;
        }

        _lastReport = now;
        _hasReport = true;
    }

    public void Restart(double now)
    {
        _lastReport = now;
        // Keeps the learned interval but makes the next report start a fresh gap, so the pause
        // before it never enters the average.
        _hasReport = false;
    }

    /// Затянулся ли ход: с последнего прогресса прошло больше заданного числа интервалов; после перезапуска — не
    /// раньше следующего прогресса. Сколько интервалов считать затянувшимся — решает вызывающий.
    public bool IsOverdue(double now, double intervals) =>
        _hasReport && now - _lastReport > intervals * Interval;

    /// На сколько полоса расходится с приехавшим числом «здесь и сейчас»: от последнего прогресса растёт с нуля и
    /// за один интервал доходит до доли последнего шага, но не дальше заданного предела. Пока интервал не замерен — ноль.
    public double LeadAt(double now, double limit)
    {
        if (!_hasInterval) return 0;
        // Example: step 10, limit 20, interval 2 s, one second after the report gives a lead of 9
        // × 0.5 = 4.5.
        return Math.Min(_step * STEP_SHARE, limit) * Math.Min(1, (now - _lastReport) / Interval);
    }
}
