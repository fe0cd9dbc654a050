#!/usr/bin/env bash
# The page's three jobs, driven over HTTP as a browser would, against the site that ./run.sh serves.
cd "$(dirname "$0")"
setsid ./run.sh > /tmp/site.log 2>&1 &
site=$!
trap 'kill -- -$site' EXIT
for i in $(seq 150); do curl -sfo /dev/null localhost:8080/Default.aspx && break; sleep 2; done
psql -q -d TestDb <<'SQL'
TRUNCATE dbo."Dials", dbo."DetailTable" RESTART IDENTITY;
INSERT INTO dbo."Dials" ("SimpleText") VALUES ('Home'), ('Office'), ('Cabin');
INSERT INTO dbo."DetailTable" VALUES ('0101', 'Paris', 1), ('0102', 'Rome', 1), ('0201', 'Oslo', 2);
SQL
jar=$(mktemp)
pass=0
fail=0
open()
{
    page=$(curl -s -b "$jar" -c "$jar" localhost:8080/Default.aspx "$@")
}
# Posts the page back as the expand link of row $1 does.
expand()
{
    open --data-urlencode "__VIEWSTATE=$(grep -o '__VIEWSTATE" value="[^"]*' <<<"$page" | cut -d'"' -f3)" \
        -d __EVENTTARGET=destinationCodesGrid --data-urlencode "__EVENTARGUMENT=ExpandCollapse\$$1"
}
has()
{
    grep -q "$1" <<<"$page"
}
check()
{
    eval "$2" && pass=$((pass + 1)) || { fail=$((fail + 1)); echo "FAIL: $1"; }
}
open
check "the page lists every dial" 'has Home && has Office && has Cabin && ! has Paris'
expand 0
check "expanding a dial shows its detail rows and no other dial's" 'has Paris && has Rome && ! has Oslo'
expand 0
check "expanding it again collapses it" 'has Home && ! has Paris'
expand 2
check "a dial with no detail rows shows an empty details grid" 'has "No records to display." && ! has Oslo'
echo "$pass passed, $fail failed"
((fail == 0))
