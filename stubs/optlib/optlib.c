/*
 * Replacement of the native pricing engine optlib_vs.dll, which cannot be had. Written from its
 * callers (src/CxxPinvoke.cs, src/CxxCalcLib.cs): market calendars, an implicit finite-difference
 * pricer for the snowball with its greeks, and the engine's self-check. Not the original engine.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NODES 501

/* The 26 terms every pricing export takes, in CxxPinvoke.cs order. */
typedef struct {
    const char *market, *startDate, *valueDate;
    int barrierType;
    double initialSpot;
    const char *koObsDateStr;
    const double *koBarriers, *koCoupons, *koFractions;
    int activeKoObsCount;
    double koPayoffParticipation, kiBarrier, kiStrike;
    int kiObsOnlyAtMaturity;
    double kiParticipationRate, maturityCoupon, protectionRatio, initialMarginRatio, marginInterestRate, amount;
    int isKnockedIn;
    const double *spots;
    int scenarioCount;
    double r, q, v;
} Terms;

#define TERMS_PARAMS const char *market, const char *startDate, const char *valueDate, int barrierType, \
    double initialSpot, const char *koObsDateStr, const double *koBarriers, const double *koCoupons, \
    const double *koFractions, int activeKoObsCount, double koPayoffParticipation, double kiBarrier, \
    double kiStrike, int kiObsOnlyAtMaturity, double kiParticipationRate, double maturityCoupon, \
    double protectionRatio, double initialMarginRatio, double marginInterestRate, double amount, \
    int isKnockedIn, const double *spots, int scenarioCount, double r, double q, double v
#define TERMS_FILL { market, startDate, valueDate, barrierType, initialSpot, koObsDateStr, koBarriers, \
    koCoupons, koFractions, activeKoObsCount, koPayoffParticipation, kiBarrier, kiStrike, kiObsOnlyAtMaturity, \
    kiParticipationRate, maturityCoupon, protectionRatio, initialMarginRatio, marginInterestRate, amount, \
    isKnockedIn, spots, scenarioCount, r, q, v }

/* Direction of the KO and KI barriers by BarrierType (enum.cs): 1 up, -1 down, 0 none. */
static const int KO_DIR[7] = { 0, 1, 0, -1, 0, 1, -1 };
static const int KI_DIR[7] = { 0, 0, 1, 0, -1, -1, 1 };

/* The layer that isKnockedIn picks, at step 0 and step 1, on a grid in ln S from lo by dx. */
typedef struct { double lo, dx, v0[NODES], v1[NODES]; } Solution;

typedef struct { char *market; long *days; int count; } Calendar;
static Calendar *calendars;
static int calendarCount;

static double at(const double *a, int k) { return a ? a[k] : 0; }

/* Days since 1970-01-01 of a yyyy-MM-dd date; 0 when it does not parse. */
static long day_number(const char *s)
{
    int y, m, d;
    if (!s || sscanf(s, "%d-%d-%d", &y, &m, &d) != 3) return 0;
    y -= m <= 2;
    long era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
    long doy = (153L * (m > 2 ? m - 3 : m + 9) + 2) / 5 + d - 1;
    return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}

static int count_items(const char *s)
{
    int n = s && *s;
    for (; s && *s; s++) n += *s == ',';
    return n;
}

/* A comma-separated list of dates, in list order. */
static int parse_dates(const char *s, long **out)
{
    int n = count_items(s);
    *out = malloc((n + 1) * sizeof(long));
    for (int k = 0; k < n; k++, s = strchr(s, ',') + 1) (*out)[k] = day_number(s);
    return n;
}

static Calendar *find_calendar(const char *market)
{
    for (int i = 0; i < calendarCount; i++)
        if (market && strcmp(calendars[i].market, market) == 0) return &calendars[i];
    return NULL;
}

static int is_business_day(const Calendar *cal, long d)
{
    long wd = ((d + 4) % 7 + 7) % 7; /* 0 Sunday .. 6 Saturday */
    if (wd == 0 || wd == 6) return 0;
    for (int i = 0; cal && i < cal->count; i++)
        if (cal->days[i] == d) return 0;
    return 1;
}

static int hit(int dir, double s, double barrier) { return dir > 0 ? s >= barrier : dir < 0 && s <= barrier; }

/* One implicit step back in time: rows 1..NODES-2 solved by Thomas, the ends just discounted. */
static void implicit_step(double *V, double l, double d, double u, double disc)
{
    double c[NODES];
    c[0] = 0;
    V[0] *= disc;
    for (int i = 1; i < NODES - 1; i++) {
        double m = d - l * c[i - 1];
        c[i] = u / m;
        V[i] = (V[i] - l * V[i - 1]) / m;
    }
    V[NODES - 1] *= disc;
    for (int i = NODES - 2; i > 0; i--) V[i] -= c[i] * V[i + 1];
}

static void solve(const Terms *t, Solution *s)
{
    const Calendar *cal = find_calendar(t->market);
    long d0 = day_number(t->valueDate), *ko;
    int nKo = parse_dates(t->koObsDateStr, &ko), *step = malloc((nKo + 1) * sizeof(int)), N = 0;
    for (int k = 0; k < nKo; k++) {
        step[k] = ko[k] > d0 ? 0 : -1; /* -1: past */
        for (long d = d0 + 1; d <= ko[k]; d++) step[k] += is_business_day(cal, d);
    }
    if (nKo > 0 && step[nKo - 1] > 0) N = step[nKo - 1];
    int bt = (unsigned)t->barrierType < 7 ? t->barrierType : 0, koDir = KO_DIR[bt], kiDir = KI_DIR[bt];
    double dt = 1.0 / 252, a = t->v * t->v / 2, b = t->r - t->q - a, H = 5 * t->v * sqrt(N * dt) + 1;
    s->lo = log(t->initialSpot) - H;
    s->dx = 2 * H / (NODES - 1);
    double l = -dt * (a / (s->dx * s->dx) - b / (2 * s->dx)), u = -dt * (a / (s->dx * s->dx) + b / (2 * s->dx));
    double d = 1 + dt * (2 * a / (s->dx * s->dx) + t->r), disc = exp(-t->r * dt);
    double S[NODES], L0[NODES], L1[NODES], *layer = t->isKnockedIn ? L1 : L0;
    double matured = t->maturityCoupon * (nKo > 0 ? at(t->koFractions, nKo - 1) : 0);
    for (int i = 0; i < NODES; i++) {
        S[i] = exp(s->lo + i * s->dx);
        L0[i] = matured;
        L1[i] = -t->kiParticipationRate * fmax(kiDir > 0 ? S[i] - t->kiStrike : t->kiStrike - S[i], 0) / t->initialSpot;
    }
    for (int n = N; n >= 0; n--) {
        if (n < N) {
            implicit_step(L0, l, d, u, disc);
            implicit_step(L1, l, d, u, disc);
        }
        for (int k = t->activeKoObsCount < 0 ? 0 : t->activeKoObsCount; k < nKo; k++) {
            if (step[k] != n) continue;
            double pay = t->koPayoffParticipation * at(t->koCoupons, k) * at(t->koFractions, k);
            for (int i = 0; i < NODES; i++)
                if (hit(koDir, S[i], at(t->koBarriers, k))) L0[i] = L1[i] = pay;
        }
        for (int i = 0; i < NODES; i++)
            if (hit(kiDir, S[i], t->kiBarrier)) L0[i] = L1[i];
        if (n == 1) memcpy(s->v1, layer, sizeof s->v1);
    }
    memcpy(s->v0, layer, sizeof s->v0);
    if (N == 0) memcpy(s->v1, layer, sizeof s->v1);
    free(ko);
    free(step);
}

/* Linear interpolation in ln S, clamped to the grid. */
static double value_at(const Solution *s, const double *layer, double spot)
{
    double x = fmin(fmax((log(spot) - s->lo) / s->dx, 0), NODES - 1);
    int i = x >= NODES - 1 ? NODES - 2 : (int)x;
    return layer[i] + (x - i) * (layer[i + 1] - layer[i]);
}

void CalcPlatform_SetCalendar(const char *market, const char *holidaysStr)
{
    Calendar *cal = find_calendar(market);
    if (!market) return;
    if (!cal) {
        calendars = realloc(calendars, (calendarCount + 1) * sizeof(Calendar));
        cal = &calendars[calendarCount++];
        cal->market = strdup(market);
    } else {
        free(cal->days);
    }
    cal->count = parse_dates(holidaysStr, &cal->days);
}

void CalcPlatform_SnowballScenario(TERMS_PARAMS, const char *greekType, double *calcResult)
{
    static const char *names[6] = { "PV", "DELTA", "GAMMA", "VEGA", "RHO", "THETA" };
    Terms t = TERMS_FILL, bumped;
    int want[6], count = 0, asked[6] = { 0 };
    const char *separators = ", \t\n\v\f\r"; /* commas, and the whitespace the library trims */
    char *list = strdup(greekType ? greekType : "");
    for (char *name = strtok(list, separators); name && count < 6; name = strtok(NULL, separators)) {
        want[count] = -1;
        for (int g = 0; g < 6; g++)
            if (strcmp(name, names[g]) == 0) asked[want[count] = g] = 1;
        count++;
    }
    free(list);
    Solution *s = malloc(5 * sizeof(Solution));
    solve(&t, &s[0]);
    for (int g = 3; g <= 4; g++) {
        if (!asked[g]) continue;
        double *term = g == 3 ? &bumped.v : &bumped.r;
        bumped = t;
        *term += 0.01;
        solve(&bumped, &s[g == 3 ? 1 : 3]);
        *term -= 0.02;
        solve(&bumped, &s[g == 3 ? 2 : 4]);
    }
    for (int i = 0; i < scenarioCount; i++) {
        double spot = spots ? spots[i] : initialSpot * (0.6 + 0.8 * i / (scenarioCount > 1 ? scenarioCount - 1 : 1));
        double pv = value_at(&s[0], s[0].v0, spot), h = 0.01 * spot;
        double up = value_at(&s[0], s[0].v0, spot + h), down = value_at(&s[0], s[0].v0, spot - h), g[6] = {
            pv, (up - down) / (2 * h), (up - 2 * pv + down) / (h * h),
            asked[3] ? (value_at(&s[1], s[1].v0, spot) - value_at(&s[2], s[2].v0, spot)) / 2 : 0,
            asked[4] ? (value_at(&s[3], s[3].v0, spot) - value_at(&s[4], s[4].v0, spot)) / 2 : 0,
            value_at(&s[0], s[0].v1, spot) - pv };
        for (int j = 0; j < count; j++)
            if (want[j] >= 0) calcResult[i * 6 + j] = g[want[j]] * amount;
    }
    free(s);
}

static void put(double *term, double x, int nan_only)
{
    if (!nan_only || isnan(*term)) *term = x;
}

/* PV at spots[0] (or initialSpot) with x in the term that target names; the caller's arrays stay. */
static double pv_with(const Terms *t, int target, double x, int nan_only)
{
    int n = count_items(t->koObsDateStr);
    double barriers[n + 1], coupons[n + 1];
    Terms w = *t;
    for (int k = 0; k < n; k++) {
        barriers[k] = at(t->koBarriers, k);
        coupons[k] = at(t->koCoupons, k);
        if (target == 6) put(&barriers[k], x, nan_only);
        if (target <= 2) put(&coupons[k], x, nan_only);
    }
    w.koBarriers = barriers;
    w.koCoupons = coupons;
    double *scalars[11] = { 0, &w.maturityCoupon, 0, &w.maturityCoupon, 0, &w.kiBarrier, 0, &w.kiStrike, &w.v, &w.r, &w.q };
    if (scalars[target]) put(scalars[target], x, nan_only);
    Solution *s = malloc(sizeof(Solution));
    solve(&w, s);
    double pv = value_at(s, s->v0, t->spots && t->scenarioCount > 0 ? t->spots[0] : t->initialSpot) * t->amount;
    free(s);
    return pv;
}

/* Bisection over the term's bracket (CalcTarget, enum.cs); NaN without a sign change and for KI_COUPON. */
double CalcPlatform_Infer(TERMS_PARAMS, double target_pv, int nan_only, int calcTarget)
{
    static const double LOW[11] = { 0, -1, -1, -1, 0, 0.01, 0.01, 0.01, 0.001, -0.5, -0.5 };
    static const double HIGH[11] = { 0, 1, 1, 1, 0, 3, 3, 3, 2, 0.5, 0.5 };
    Terms t = TERMS_FILL;
    if (calcTarget < 1 || calcTarget > 10 || calcTarget == 4) return NAN;
    double scale = calcTarget >= 5 && calcTarget <= 7 ? initialSpot : 1;
    double lo = LOW[calcTarget] * scale, hi = HIGH[calcTarget] * scale;
    double fLo = pv_with(&t, calcTarget, lo, nan_only) - target_pv, fHi = pv_with(&t, calcTarget, hi, nan_only) - target_pv;
    if (!(fLo * fHi <= 0)) return NAN;
    for (int i = 0; i < 60; i++) {
        double mid = (lo + hi) / 2, fMid = pv_with(&t, calcTarget, mid, nan_only) - target_pv;
        if ((fMid < 0) == (fLo < 0)) {
            lo = mid;
            fLo = fMid;
        } else {
            hi = mid;
        }
    }
    return (lo + hi) / 2;
}

/* A European put written as this product, already knocked in: Black-Scholes gives 6.458. */
double CalcPlatform_Test(void)
{
    Terms t = { .market = "", .startDate = "2026-01-02", .valueDate = "2026-01-02", .barrierType = 4,
        .initialSpot = 100, .koObsDateStr = "2026-12-22", .kiStrike = 100, .kiParticipationRate = 1,
        .amount = 100, .isKnockedIn = 1, .r = 0.03, .q = 0, .v = 0.2 };
    Solution s;
    solve(&t, &s);
    return -value_at(&s, s.v0, t.initialSpot) * t.amount;
}
