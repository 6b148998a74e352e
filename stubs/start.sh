# Starts, on 127.0.0.1, the services that stand in for the outside world, and exports the settings
# that point the code at them. Each run resets their data. Source it from the project's root:
#   . stubs/start.sh
# - MySQL: Debian's MariaDB (installed when missing); database fines with src/schema.sql and
#   example/data.sql, database fines_test with the schema alone for the tests; user fines.
# - AWS Secrets Manager: moto_server, holding the database and SMTP secrets.
# - The iForce/eNaTIS payment API: stubs/payment_api.py over stubs/fines.json.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)

export IFORCE_ENATIS_API_BASE_URL=http://127.0.0.1:5056/
export AWS_ENDPOINT_URL=http://127.0.0.1:5055
export AWS_REGION=eu-west-1
export AWS_ACCESS_KEY_ID=placeholder
export AWS_SECRET_ACCESS_KEY=placeholder

secrets() { aws --region "$AWS_REGION" secretsmanager "$@"; }
wait_for() {
    for _ in $(seq 60); do "$@" >/dev/null 2>&1 && return 0; sleep 0.5; done
    echo "start.sh: no answer from: $*" >&2; return 1
}

if ! command -v mariadbd >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    nohup mysqld_safe --bind-address=127.0.0.1 --port=3306 >/dev/null 2>&1 &
    wait_for mariadb-admin ping
fi
mariadb -u root <<'SQL'
DROP DATABASE IF EXISTS fines;
DROP DATABASE IF EXISTS fines_test;
CREATE DATABASE fines;
CREATE DATABASE fines_test;
CREATE USER IF NOT EXISTS 'fines'@'%' IDENTIFIED BY 'fines-local';
GRANT ALL ON fines.* TO 'fines'@'%';
GRANT ALL ON fines_test.* TO 'fines'@'%';
SQL
mariadb -u root fines < "$ROOT/src/schema.sql"
mariadb -u root fines < "$ROOT/example/data.sql"
mariadb -u root fines_test < "$ROOT/src/schema.sql"

pkill -f 'moto_server -H 127.0.0.1 -p 5055' || true
pkill -f 'payment_api.py 5056' || true
sleep 0.5
MOTO_ACCOUNT_ID=000000000000 nohup moto_server -H 127.0.0.1 -p 5055 >/dev/null 2>&1 &
nohup python3 "$ROOT/stubs/payment_api.py" 5056 >/dev/null 2>&1 &
wait_for secrets list-secrets
secrets create-secret --name YOUR_DB_SECRET_NAME >/dev/null \
    --secret-string '{"username":"fines","password":"fines-local","host":"127.0.0.1","port":3306,"dbname":"fines"}'
secrets create-secret --name YOUR_SMTP_SECRET_NAME >/dev/null \
    --secret-string '{"username":"smtp-user","password":"smtp-password"}'
wait_for curl -s "${IFORCE_ENATIS_API_BASE_URL}"
